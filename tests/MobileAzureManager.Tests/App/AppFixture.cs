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
            Phone.Start(typeof(Elnono.MobileAzureManager.Droid.Setup).Assembly);
        }

        public string Screen => Phone.Screen();

        public string Run(string command) => Phone.Run(command);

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
