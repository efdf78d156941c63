using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Elnono.AppFactory.Framework.Core.Security;
using Elnono.MobileAzureManager.Core.Providers;
using Xunit;

namespace MobileAzureManager.Tests.App
{
    [Collection("Mvx")]
    public class SubscriptionsTests
    {
        const string Dev = "11111111-1111-1111-1111-111111111111", Test = "22222222-2222-2222-2222-222222222222";

        static ILocalStorageProvider Storage => Mvx.Resolve<ILocalStorageProvider>();

        // The screen once it shows the text (a step may still wait on the Azure stand-in), at most 10 s.
        static void OpenSubscriptionsAfterImport(AppFixture app)
        {
            app.StartWithSampleImported();
            app.Run("up");
            app.Run("tap nav_subscriptions");
            app.Until("subList SubscriptionSelectableListView rows=2");
        }

        // One row per subscription (name, status, admin) and one group per imported certificate; refresh shows what
        // the server tells now.
        [Fact]
        public void List_ShowsEachSubscriptionInItsCertificateGroup_AndRefreshReloadsIt()
        {
            using var app = new AppFixture();
            OpenSubscriptionsAfterImport(app);
            var screen = app.Screen;
            Assert.Contains("Dev subscription | Active | admin@contoso.test | " + Dev, screen);
            Assert.Contains("Test subscription | Active | ops@contoso.test | " + Test, screen);
            Assert.Contains("subscriptionGroupsList MvxListView rows=1\n  [0] " + Storage.LoadCertificateKeyForSubscription(Dev), screen);

            lock (app.Server.State)
            {
                app.Server.State.Subscriptions[1].Status = "Disabled";
                app.Server.State.Subscriptions[0].AdminEmail = "new@contoso.test";
            }
            app.Run("wait 1");
            app.Run("tap subscriptions_refresh");
            screen = app.Until("Test subscription | Inactive");
            Assert.Contains("Test subscription | Inactive | ops@contoso.test", screen);
            Assert.Contains("Dev subscription | Active | new@contoso.test", screen);
        }

        // In edit mode the selected subscriptions are removed after the confirmation, with their stored data; the
        // file's certificate stays while another of its subscriptions uses it. The overview follows.
        [Theory]
        [InlineData("row subList 0", 1)]
        [InlineData("menu action_all", 0)]
        public async Task Remove_SelectedSubscriptions_GoWithTheirStoredData(string select, int left)
        {
            using var app = new AppFixture();
            OpenSubscriptionsAfterImport(app);
            var certKey = Storage.LoadCertificateKeyForSubscription(Dev);
            app.Run("menu action_edit");
            app.Run(select);
            Assert.Contains("Do you really want to delete", app.Run("menu action_remove"));
            app.Run("tap OK");
            var screen = app.Until($"subList SubscriptionSelectableListView rows={left}\n");
            Assert.Contains($"subList SubscriptionSelectableListView rows={left}\n", screen);
            Assert.Equal(left, Storage.GetSubscriptionIds().Length);
            Assert.Equal(left, new[] { Dev, Test }.Count(id => Storage.LoadCertificateKeyForSubscription(id) == certKey));
            Assert.Equal(left > 0, await Mvx.Resolve<ICertificateManager>().LoadCertFromStoreAsync(certKey) != null);
            Assert.Contains(left > 0 ? "usageLayout MvxListView rows=1" : "No active subscription", app.Run("up"));
        }

        // Choosing another certificate's group locks all other subscriptions after the confirmation and closes the
        // app; started again, the locked ones are kept out of the Azure calls and listed last. Cancel changes nothing.
        [Theory]
        [InlineData("OK")]
        [InlineData("Cancel")]
        public void UseOneGroupOnly_LocksTheOthers_AndClosesTheApp(string answer)
        {
            using var app = new AppFixture();
            app.StartWithSampleImported();
            var second = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "second.publishsettings");
            File.WriteAllText(second, $"<PublishData><PublishProfile ManagementCertificate=\"{NewPfx()}\"><Subscription Id=\"{Test}\" Name=\"Test subscription\" /></PublishProfile></PublishData>");
            app.Run("open " + second);
            app.Run("tap Reload");
            app.Run("wait 1");
            app.Run("up");
            var screen = app.Run("tap nav_subscriptions");
            var devKey = Storage.LoadCertificateKeyForSubscription(Dev);
            var groups = screen.Split('\n').Where(l => l.Contains("] MAMCERT_")).ToList();
            Assert.Equal(2, groups.Count);
            Assert.Contains("dialog \"Could not connect\"", app.Run("row subscriptionGroupsList " + groups.FindIndex(g => g.EndsWith("] " + devKey))));
            screen = app.Run("tap " + answer);
            if (answer == "Cancel")
            {
                Assert.Contains("SubscriptionsView", screen);
                Assert.False(Storage.IsSubscriptionLocked(Test));
                return;
            }
            Assert.True(app.Phone.IsClosed);
            Assert.True(Storage.IsSubscriptionLocked(Test));
            Assert.False(Storage.IsSubscriptionLocked(Dev));

            app.Restart();
            screen = app.Until("[0] Dev subscription |");
            Assert.Contains("usageLayout MvxListView rows=1", screen);

            app.Run("up");
            screen = app.Run("tap nav_subscriptions");
            Assert.Contains("rows=2\n  [0] " + devKey + "\n  [1] " + Storage.LoadCertificateKeyForSubscription(Test), screen);
            // Unknown: the locked one was not loaded from Azure (the server log can't show it: apps of earlier tests in
            // this test process still poll the server that the environment names)
            Assert.Contains("Test subscription | Unknown | - | " + Test + " | Locked", screen);
        }

        static string NewPfx()
        {
            using var rsa = RSA.Create(2048);
            using var cert = new CertificateRequest("CN=Second", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(1));
            return Convert.ToBase64String(cert.Export(X509ContentType.Pfx));
        }

        // A subscription the server refuses (403, here: no longer there) offers to delete it: Delete removes it,
        // "No, cancel" keeps it stored. Either way the list shows only the subscriptions that loaded.
        [Theory]
        [InlineData("Delete", false)]
        [InlineData("No, cancel", true)]
        public void ForbiddenSubscription_OffersToDeleteIt(string answer, bool kept)
        {
            using var app = new AppFixture();
            OpenSubscriptionsAfterImport(app);
            lock (app.Server.State) app.Server.State.Subscriptions.RemoveAt(1);
            app.Run("wait 1");
            app.Run("tap subscriptions_refresh");
            var screen = app.Until("Button1 Button \"Delete\"");
            Assert.Contains("dialog \"Error\":", screen);
            app.Run("tap " + answer);
            screen = app.Until("subList SubscriptionSelectableListView rows=1\n");
            Assert.Contains("rows=1\n  [0] Dev subscription | Active", screen);
            Assert.Equal(kept, Storage.GetSubscriptionIds().Contains(Test));
        }

        // "Add subscription" opens the sign-in page of MAM_SIGNIN_URL; its link to the publish settings is
        // intercepted, the file downloaded with the page's cookies and imported, and the screen closes.
        [Fact]
        public void AddBySigningIn_ImportsThePublishSettings_AndClosesTheScreen()
        {
            using var app = new AppFixture();
            app.Run("tap ok");
            app.Run("tap ok");
            app.Run("tap noSubscriptionAddButton");
            var screen = app.Run("tap OK");
            Assert.Contains("(Elnono.MobileAzureManager.Droid.Views.AddSubscriptionView)", screen);
            Assert.Contains($"addSubscriptionWebView WebView url={app.Server.BaseUrl}signin", screen);

            app.Run("link addSubscriptionWebView download");
            screen = app.Until("Test subscription |");
            Assert.Contains("(Elnono.MobileAzureManager.Droid.Views.OverviewView)", screen);
            Assert.Contains("Dev subscription |", screen);
            Assert.Equal(new[] { Dev, Test }, Storage.GetSubscriptionIds().OrderBy(id => id));
            var pageCookie = Android.Webkit.CookieManager.Instance.GetCookie(app.Server.BaseUrl);
            Assert.StartsWith("MamSignIn=", pageCookie);
            Assert.Contains(Elnono.MobileAzureManager.Core.Droid.Common.CustomCookieManager.GetCookies(), c => c.Name + "=" + c.Value == pageCookie);
        }
    }
}
