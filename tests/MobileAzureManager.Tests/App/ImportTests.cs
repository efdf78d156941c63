using System.IO;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Cirrious.CrossCore;
using Elnono.MobileAzureManager.Core.Providers;
using MobileAzureManager.Tests.Platform;
using Xunit;

namespace MobileAzureManager.Tests.App
{
    [Collection("Mvx")]
    public class ImportTests
    {
        const string Dev = "11111111-1111-1111-1111-111111111111", Test = "22222222-2222-2222-2222-222222222222";

        // Opening the sample imports both subscriptions; opening it again asks to replace each one in turn: Reload removes
        // and re-adds it (each moves behind the other, so the order ends as it began), Cancel keeps it as it was. Both
        // stay stored either way.
        [Theory]
        [InlineData("Reload", new[] { Dev, Test })]
        [InlineData("Cancel", new[] { Dev, Test })]
        public void OpeningTheSample_ImportsBoth_AndOpeningAgainAsksToReplace(string answer, string[] storedIds)
        {
            using var app = new AppFixture();
            var screen = app.StartWithSampleImported();
            Assert.Contains("Dev subscription | 4 | 20 | 2 | 20 | 2 | 20", screen);
            Assert.Contains("Test subscription | 2 | 20 | 2 | 20 | 1 | 20", screen);

            screen = app.Run("open " + AppFixture.SamplePath);
            Assert.Contains("dialog \"Reload subscription\":", screen);
            Assert.Contains($"subscription {Dev} is already in use", screen);
            Assert.Contains($"subscription {Test} is already in use", app.Run("tap " + answer));
            app.Run("tap " + answer);
            Assert.DoesNotContain("dialog", app.Run("wait 1"));
            Assert.Equal(storedIds, Mvx.Resolve<ILocalStorageProvider>().GetSubscriptionIds());
            // The removal's refresh may still have read the ids without the reloaded one (noted): refresh to see both.
            app.Run("tap refreshButton");
            screen = app.Run("wait 1");
            Assert.Contains("Dev subscription |", screen);
            Assert.Contains("Test subscription |", screen);
        }

        // Both subscriptions of the sample point at the key of its one certificate, a key that is the same in every run.
        [Fact]
        public void OpeningTheSample_StoresTheCertificateKeyOfTheFile_ForBothSubscriptions()
        {
            using var app = new AppFixture();
            app.StartWithSampleImported();
            var key = PublishSettingsServiceTests.Key(XDocument.Load(AppFixture.SamplePath).Root.Element("PublishProfile").Attribute("ManagementCertificate").Value);
            var storage = Mvx.Resolve<ILocalStorageProvider>();
            Assert.Equal(new[] { key, key }, new[] { storage.LoadCertificateKeyForSubscription(Dev), storage.LoadCertificateKeyForSubscription(Test) });
        }

        // A file without PublishData/PublishProfile imports nothing and ends in the unexpected-error dialog; a file that
        // is gone when the app reads it imports nothing either, and the app keeps running.
        [Fact]
        public void AFileWithoutPublishProfile_OrOneThatCannotBeRead_ImportsNothing()
        {
            using var app = new AppFixture();
            app.Run("tap ok");
            app.Run("tap ok");
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".publishsettings");
            File.WriteAllText(file, "<PublishData/>");
            try
            {
                var screen = app.Run("open " + file);
                Assert.Contains("dialog \"Unexpected error\":", screen);
                Assert.Contains("usageLayout MvxListView rows=0", screen);
                Assert.Empty(Mvx.Resolve<ILocalStorageProvider>().GetSubscriptionIds());

                File.Delete(file);
                AndroidHost.RunOnUiThread(() => AndroidHost.Launch(new Intent(Intent.ActionView, Android.Net.Uri.FromFile(new Java.IO.File(file)))));
                Assert.DoesNotContain("crash:", app.Run("wait 1"));
                Assert.Empty(Mvx.Resolve<ILocalStorageProvider>().GetSubscriptionIds());
            }
            finally { File.Delete(file); }
        }
    }
}
