using System;
using System.Collections.Generic;
using System.IO;
using AzureManagement;
using Device;

namespace MobileAzureManager.Tests.App
{
    // The app freshly installed on the device stand-in (temporary data and home folders; its log goes to ~/Documents)
    // against the Azure stand-in, started from its launcher as by `bash start.sh`; commands and screens as Device prints.
    public sealed class AppFixture : IDisposable
    {
        private readonly Dictionary<string, string> _environment = new Dictionary<string, string>();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "mam-app-" + Guid.NewGuid().ToString("N"));
        public readonly AzureManagementServer Server = AzureManagementServer.Start();
        public readonly Phone Phone = new Phone();

        public AppFixture()
        {
            Set("MAM_DEVICE_DATA", Path.Combine(_folder, "device"));
            Set("HOME", Path.Combine(_folder, "home"));
            Directory.CreateDirectory(Path.Combine(_folder, "home", "Documents"));
            Set("MAM_SERVICE_URL", Server.BaseUrl);
            Set("MAM_SIGNIN_URL", Server.BaseUrl + "signin");
            // Each fixture is a new app process: Dalveno's lazy services of an earlier app in this test process must not serve it.
            Elnono.AppFactory.Framework.Core.Dalveno.UseSingletons = false;
            Phone.Start(typeof(Elnono.MobileAzureManager.Droid.Setup).Assembly);
        }

        // Ends the app as Android ends its process, lets the test change the device data folder, and starts it again.
        public string Restart(Action<string> onDeviceData = null)
        {
            Phone.Stop();
            onDeviceData?.Invoke(Path.Combine(_folder, "device"));
            Phone.Start(typeof(Elnono.MobileAzureManager.Droid.Setup).Assembly);
            return Screen;
        }

        public string Screen => Phone.Screen();

        public string Run(string command) => Phone.Run(command);

        // The screen once it shows (or no longer shows) the text, polled for at most 10 s: for work the app finishes
        // in the background after a command returned.
        public string Until(string text, bool present = true)
        {
            for (var i = 0; i < 100 && Screen.Contains(text) != present; i++) System.Threading.Thread.Sleep(100);
            return Screen;
        }

        public static string SamplePath => Path.Combine(AppContext.BaseDirectory, "AzureManagementState", "sample.publishsettings");

        // Passes the first-start dialogs (trial, tracking) and opens the sample .publishsettings (both subscriptions).
        public string StartWithSampleImported()
        {
            Run("tap ok");
            Run("tap ok");
            Run("open " + SamplePath);
            return Run("wait 1");
        }

        private void Set(string name, string value)
        {
            _environment[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }

        public void Dispose()
        {
            Phone.Stop();
            Server.Dispose();
            foreach (var pair in _environment) Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }
    }
}
