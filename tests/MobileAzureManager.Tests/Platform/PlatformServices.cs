/*
 * MemorySettings keeps settings in a dictionary, and PlatformScope wires it and a messenger into
 * Mvx around an Android host, undoing the device-folder change on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Runtime;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.AppFactory.Framework.Core.Provider;
using MobileAzureManager.Tests.Core;

namespace MobileAzureManager.Tests.Platform
{
    internal sealed class MemorySettings : ISettingsProvider
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public void Save(string key, string value) => Values[key] = value;
        /// <summary>
        /// A missing key loads as an empty string, matching what the device provider returns after
        /// Remove.
        /// </summary>
        public string Load(string key) => Values.TryGetValue(key, out var value) ? value : string.Empty;
        public void Remove(string key) => Values.Remove(key);
    }

    // The Mvx services of the app's platform layer, and an Android device (application context) with its own
    // temporary data folder while the test runs.
    internal sealed class PlatformScope : IDisposable
    {
        /// <summary>
        /// Captured by the field initializer before the constructor overwrites the variable, so
        /// Dispose can restore it.
        /// </summary>
        private readonly string _oldData = Environment.GetEnvironmentVariable("MAM_DEVICE_DATA");
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "mam-test-" + Guid.NewGuid().ToString("N"));
        public readonly MemorySettings Settings = new MemorySettings();
        public readonly IMvxMessenger Messenger = new MvxMessengerHub();

        public PlatformScope()
        {
            CoreServices.Register();
            Mvx.RegisterSingleton<ISettingsProvider>(Settings);
            Mvx.RegisterSingleton(Messenger);
            // Set before AndroidHost starts, so the host sees this test's folder.
            Environment.SetEnvironmentVariable("MAM_DEVICE_DATA", DataFolder);
            AndroidHost.Start(typeof(PlatformScope).Assembly);
        }

        public void Dispose()
        {
            // The host is stopped before the variable is restored and the folder removed.
            AndroidHost.Stop();
            Environment.SetEnvironmentVariable("MAM_DEVICE_DATA", _oldData);
            if (Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);
        }
    }
}
