using Xunit;

namespace MobileAzureManager.Tests.App
{
    [Collection("Mvx")]
    public class StartTests
    {
        // A fresh install starts on the Overview: after the one-time trial and tracking notices it tells that there is
        // no subscription yet and offers to add one; back leaves the app.
        [Fact]
        public void FreshInstall_ShowsOverviewWithoutSubscription_AndBackLeavesTheApp()
        {
            using var app = new AppFixture();
            Assert.Contains("== Mobile Azure Manager (Elnono.MobileAzureManager.Droid.Views.OverviewView)", app.Screen);
            Assert.Contains("Your 7-day trial of the Pro version has started.", app.Screen);
            app.Run("tap ok");
            var screen = app.Run("tap ok");
            Assert.DoesNotContain("dialog", screen);
            Assert.Contains("noSubscriptionText TextView \"No active subscription. Add a subscription to start.\"", screen);
            Assert.Contains("noSubscriptionAddButton Button \"Add subscription\"", screen);
            Assert.Contains("(the app was closed: no activity left)", app.Run("back"));
            Assert.True(app.Phone.IsClosed);
        }
    }
}
