using System;
using System.Linq;
using System.Threading;
using AzureManagement;
using Xunit;

namespace MobileAzureManager.Tests.App
{
    [Collection("Mvx")]
    public class OverviewTests
    {
        static void Shows(string screen, string text) => Assert.True(screen.Contains(text), $"\"{text}\" not on the screen:\n{screen}");

        // Usage (cores, hosted services, storage accounts: current | max) per subscription and, with two or more, the
        // "Overview" entry summing them; the number of cloud services; Refresh reads the server again.
        [Fact]
        public void Overview_ShowsUsageSummed_AndRefreshReadsTheServerAgain()
        {
            using var app = new AppFixture();
            var screen = app.StartWithSampleImported();
            Shows(screen, "usageLayout MvxListView rows=3\n    [0] Overview | 6 | 40 | 4 | 40 | 3 | 40\n");
            Shows(screen, "Dev subscription | 4 | 20 | 2 | 20 | 2 | 20");
            Shows(screen, "Test subscription | 2 | 20 | 2 | 20 | 1 | 20");
            Shows(screen, "numberOfCloudServices TextView \"4\"");

            lock (app.Server.State)
            {
                var dev = app.Server.State.Subscriptions.First(s => s.Name == "Dev subscription");
                dev.CurrentStorageAccounts = 5;
                dev.CloudServices.RemoveAll(c => c.Name == "buildagent");
            }
            app.Run("tap refreshButton");
            screen = app.Run("wait 1");
            Shows(screen, "[0] Overview | 5 | 40 | 3 | 40 | 6 | 40");
            Shows(screen, "Dev subscription | 3 | 20 | 1 | 20 | 5 | 20");
            Shows(screen, "numberOfCloudServices TextView \"3\"");
        }

        // Only active subscriptions are shown; with one left there is no summed entry and only its cloud services count.
        [Fact]
        public void ADisabledSubscription_IsLeftOut()
        {
            using var app = new AppFixture();
            lock (app.Server.State) app.Server.State.Subscriptions.First(s => s.Name == "Test subscription").Status = "Disabled";
            var screen = app.StartWithSampleImported();
            Shows(screen, "usageLayout MvxListView rows=1\n    [0] Dev subscription | 4 | 20 | 2 | 20 | 2 | 20\n");
            Shows(screen, "numberOfCloudServices TextView \"2\"");
        }

        // With the server down a refresh tells that there is no connection (a refused connection maps to
        // NoConnectionAvailable) and shows the notice; Retry once the server is back brings the usage back.
        [Fact]
        public void WhenTheServerIsDown_RefreshShowsTheNoConnectionNotice_AndRetryRecovers()
        {
            using var app = new AppFixture();
            app.StartWithSampleImported();
            var port = new Uri(app.Server.BaseUrl).Port;
            app.Server.Dispose();
            var screen = app.Run("tap refreshButton");
            Shows(screen, "Message TextView \"Keine Internet-Verbindung.\"");
            screen = app.Run("tap OK");
            Shows(screen, "noConnectionText TextView \"No connection to Azure.\"");
            Shows(screen, "usageLayout MvxListView rows=0");
            Thread.Sleep(1000); // the failed load is cached for the 1 s a forced refresh accepts

            using var server = AzureManagementServer.Start(null, port);
            app.Run("tap noConnectionRetryButton");
            screen = app.Run("wait 1");
            Assert.DoesNotContain("noConnectionLayout", screen);
            Shows(screen, "[0] Overview | 6 | 40 | 4 | 40 | 3 | 40");
        }

        // The side menu opens each screen; Groups and Web apps are Pro and open during the trial.
        [Fact]
        public void SideMenu_OpensEachScreen()
        {
            using var app = new AppFixture();
            app.StartWithSampleImported();
            Shows(app.Run("up"), "nav_about TextView \"About\"");
            foreach (var (nav, view) in new[] { ("nav_subscriptions", "SubscriptionsView"), ("nav_cloud_services", "CloudServicesView"),
                ("nav_virtual_machines", "VirtualMachinesView"), ("nav_groups", "GroupsView"), ("nav_web_apps", "WebSitesListView"), ("nav_about", "AboutView") })
            {
                Shows(app.Run("tap " + nav), $"(Elnono.MobileAzureManager.Droid.Views.{view})");
                // Groups opens on its new-group form when there is no group: the first back closes the form.
                for (int i = 0; i < 3 && !app.Screen.Contains("Views.OverviewView)"); i++) app.Run("back");
                Shows(app.Screen, "Views.OverviewView)");
            }
        }

        // Without an active subscription the screens that need one say so and stay on the Overview.
        [Fact]
        public void WithoutSubscription_TheScreensThatNeedOne_SaySo()
        {
            using var app = new AppFixture();
            app.Run("tap ok");
            app.Run("tap ok");
            app.Run("up");
            foreach (var (nav, what) in new[] { ("nav_cloud_services", "Cloud services"), ("nav_virtual_machines", "Virtual machines"),
                ("nav_groups", "Groups"), ("nav_web_apps", "Web apps") })
            {
                var screen = app.Run("tap " + nav);
                Shows(screen, $"(Elnono.MobileAzureManager.Droid.Views.OverviewView)");
                Shows(screen, $"Message TextView \"No active subscription. {what} can't be displayed.\"");
                app.Run("tap OK");
            }
        }
    }
}
