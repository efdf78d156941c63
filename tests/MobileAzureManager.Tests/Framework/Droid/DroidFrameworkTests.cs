/*
 * Exercises three Android framework pieces against a temporary folder per test: the settings
 * provider, whose values land in a shared-preferences file under MAM_DEVICE_DATA; the file logging
 * channel, which writes a dated log under HOME's Documents folder and prunes older logs; and
 * BindTrigger, which reports changes of a bound model property. Environment variables are changed
 * only around the calls that read them and then restored, and Dispose removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Droid;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Droid.Extensions;
using Elnono.AppFactory.Framework.Droid.Providers;
using Elnono.AppFactory.Framework.Services;
using Xunit;

namespace MobileAzureManager.Tests.Framework.Droid
{
    [Collection("Mvx")]
    public sealed class DroidFrameworkTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "mam-droid-" + Guid.NewGuid().ToString("N"));

        public DroidFrameworkTests()
        {
            // Registers a recording exception handler and a silent logging service in the shared
            // Mvx container first.
            FrameworkServices.Register();
            Directory.CreateDirectory(_folder);
        }

        private sealed class Globals : IMvxAndroidGlobals
        {
            public Context ApplicationContext { get; } = new Android.App.Application();
        }

        [Fact]
        public void SettingsProvider_KeepsValuesInSharedPreferencesOfTheDevice()
        {
            // Kept so the finally block can restore it for later tests.
            var previous = Environment.GetEnvironmentVariable("MAM_DEVICE_DATA");
            Environment.SetEnvironmentVariable("MAM_DEVICE_DATA", _folder);
            try
            {
                Mvx.RegisterSingleton<IMvxAndroidGlobals>(new Globals());
                new DroidSettingsProvider().Save("voucher", "ABC");

                Assert.Equal("ABC", new DroidSettingsProvider().Load("voucher"));
                // Exactly one preferences file must exist and contain the value, so it was written
                // to the device folder and not only cached.
                Assert.Contains("ABC", File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(_folder, "shared_prefs")))));
                new DroidSettingsProvider().Remove("voucher");
                Assert.Equal("", new DroidSettingsProvider().Load("voucher"));
            }
            finally { Environment.SetEnvironmentVariable("MAM_DEVICE_DATA", previous); }
        }

        [Fact]
        public void FileLoggingChannel_WritesTodaysLogAndRemovesLogsOlderThanTwoDays()
        {
            var documents = Directory.CreateDirectory(Path.Combine(_folder, "Documents")).FullName;
            // Names use yyyy_MM_dd: the file from three days back is past the two-day limit and
            // must go, the one from yesterday must stay.
            var old = Path.Combine(documents, DateTime.Now.AddDays(-3).ToString("yyyy_MM_dd") + "_Default.log");
            var recent = Path.Combine(documents, DateTime.Now.AddDays(-1).ToString("yyyy_MM_dd") + "_Default.log");
            File.WriteAllText(old, "old");
            File.WriteAllText(recent, "recent");
            var home = Environment.GetEnvironmentVariable("HOME");
            // HOME is switched only around the constructor, so the channel must settle its
            // Documents path there.
            Environment.SetEnvironmentVariable("HOME", _folder);
            FileLoggingChannel channel;
            try { channel = new FileLoggingChannel("test"); }
            finally { Environment.SetEnvironmentVariable("HOME", home); }

            channel.LogInformation("hello {0}", "world");
            var today = Path.Combine(documents, DateTime.Now.ToString("yyyy_MM_dd") + "_Default.log");
            // Polls for up to ten seconds, since the line may be written after LogInformation
            // returns.
            SpinWait.SpinUntil(() => File.Exists(today) && File.ReadAllText(today).Contains("hello world"), TimeSpan.FromSeconds(10));

            Assert.Contains("Information | Task[", File.ReadAllText(today));
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
        }

        private sealed class Owner : IMvxBindingContextOwner
        {
            public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();
        }

        private sealed class Model : MvxNotifyPropertyChanged
        {
            private bool _mode;

            public bool Mode
            {
                get { return _mode; }
                set { _mode = value; RaisePropertyChanged(() => Mode); }
            }
        }

        /// <summary>
        /// Runs main-thread requests inline so binding callbacks fire during the property sets
        /// themselves.
        /// </summary>
        private sealed class Inline : MvxMainThreadDispatcher
        {
            public override bool RequestMainThreadAction(Action action)
            {
                action();
                return true;
            }
        }

        [Theory]
        [InlineData(true, new[] { false, true, true, false })]
        [InlineData(false, new[] { false, true, false })]
        public void BindTrigger_RunsOnChangesAndAgainForANewModelWhenAsked(bool recreateWhenModelChanges, bool[] expected)
        {
            new Inline();
            var owner = new Owner { BindingContext = { DataContext = new Model() } };
            var seen = new List<bool>();
            var set = owner.CreateBindingSet<Owner, Model>();
            set.BindTrigger(m => m.Mode, mode => seen.Add(mode), recreateWhenModelChanges: recreateWhenModelChanges);
            set.Apply();

            ((Model)owner.BindingContext.DataContext).Mode = true;
            ((Model)owner.BindingContext.DataContext).Mode = true;
            owner.BindingContext.DataContext = new Model { Mode = true };
            owner.BindingContext.DataContext = new Model();

            // With recreation the calls read: false on apply, true after the first set, nothing
            // for the repeated true, true again for the new model holding true, false for the last
            // model. Without it the new model holding true is not reported, since the value did
            // not change, but the switch back to false is.
            Assert.Equal(expected, seen);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); }
            catch (IOException) { }
        }
    }
}
