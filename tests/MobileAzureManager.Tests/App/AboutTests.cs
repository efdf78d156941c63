/*
 * Drives the app's About screen and its licence rules through AppFixture commands, asserting on
 * the printed screen, on the log file the app writes in the background and on stored preferences.
 * Start closes the two first-start dialogs and can also end the trial. TrialStartedDaysAgo is
 * handed to Restart, which calls it between stopping and starting the app, so the rewritten shared
 * preferences are read at the next start. Log and Logged read the app's log and poll it where a
 * result arrives after the command has returned. OwnedPro clears the billing flag it sets in a
 * finally block, so later tests start without Pro.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Elnono.MobileAzureManager.Core.Services;
using Xamarin.InAppBilling;
using Xunit;

namespace MobileAzureManager.Tests.App
{
    // The About screen and the licence around it: trial dialogs and version label, buying Pro,
    // restoring purchases, vouchers, the tracking opt-out and the mail/browser/store links.
    [Collection("Mvx")]
    public class AboutTests
    {
        /// <summary>
        /// Start of the version label's line as the device prints it; tests append either the
        /// quoted text or just its opening quote.
        /// </summary>
        const string Label = "View_About_VersionInfoTextView TextView ";
        /// <summary>
        /// Ends at checked= so that a test appends true or false for the checkbox state.
        /// </summary>
        const string Tracking = "View_About_ToggleAnalyticTrackingCheckBox CheckBox \"Send anonymous usage data\" checked=";

        // The trial start as the app stores it: UTC, invariant culture, in the default shared preferences.
        internal static Action<string> TrialStartedDaysAgo(int days, bool secondTrialRecorded = true) => device =>
        {
            // Restart passes in the device data folder, and the preferences file lies in its
            // shared_prefs subfolder; the file must already exist, as XDocument.Load throws
            // otherwise.
            var file = Path.Combine(device, "shared_prefs", "com.Elnono.MobileAzureManager.Droid_preferences.xml");
            var prefs = XDocument.Load(file);
            // Both trial keys are removed first so the keys added below are not written twice;
            // with secondTrialRecorded false, this also drops a second-trial key the app had
            // stored.
            prefs.Root.Elements("string").Where(e => (string)e.Attribute("name") is "TrialVersionStartDate" or "SecondTrialVersionStartDate").Remove();
            // For days = 8 the stored start lies eight days back, one day past the seven-day
            // trial, so the next start treats the trial as over.
            var start = DateTime.UtcNow.AddDays(-days).ToString(CultureInfo.InvariantCulture);
            // Without the second key the install looks as if it predates that key, which is the
            // case where the app restarts the trial once.
            foreach (var key in secondTrialRecorded ? new[] { "TrialVersionStartDate", "SecondTrialVersionStartDate" } : new[] { "TrialVersionStartDate" })
                prefs.Root.Add(new XElement("string", new XAttribute("name", key), start));
            // Restart calls this while the app is stopped, so the app reads the new values at its
            // next start.
            prefs.Save(file);
        };

        /// <summary>
        /// Each test except the first-start one begins here. A new install shows the trial dialog
        /// and the tracking dialog, and each closes with one tap on ok.
        /// </summary>
        static AppFixture Start(bool trialOver = false)
        {
            var app = new AppFixture();
            app.Run("tap ok");
            app.Run("tap ok");
            // With trialOver the trial is backdated eight days and the app restarted. The
            // end-of-trial dialog is asserted and closed, which leaves the app in its Standard
            // version.
            if (trialOver)
            {
                Assert.Contains("Your trial of the Pro version has ended.", app.Restart(TrialStartedDaysAgo(8)));
                app.Run("tap ok");
            }
            return app;
        }

        /// <summary>
        /// Opens About from the current screen by going up and tapping its navigation entry, and
        /// returns the screen the last command printed.
        /// </summary>
        static string About(AppFixture app)
        {
            app.Run("up");
            return app.Run("tap nav_about");
        }

        // The app's own log (written in the background) under ~/Documents.
        static string Log() => File.ReadAllText(Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Documents"), "*_Default.log").Single());

        /// <summary>
        /// Rereads the whole log until it holds the text, for at most 5000 ms. It returns false on
        /// timeout, so Assert.True fails if the app never wrote the line.
        /// </summary>
        static bool Logged(string text) => System.Threading.SpinWait.SpinUntil(() => Log().Contains(text), 5000);

        [Fact]
        public void Trial_StartsWithItsDialogOnce_AndTheLabelSaysTrial()
        {
            // No Start here, because the first-start dialogs are under test and both are on the
            // first screen together.
            using var app = new AppFixture();
            Assert.Contains("Your 7-day trial of the Pro version has started.", app.Screen);
            Assert.Contains("dialog \"Nutzungsdaten\"", app.Screen);
            app.Run("tap ok");
            app.Run("tap ok");
            About(app);
            // The days left come from the purchase service in the background, after the label first shows.
            Assert.Contains(Label + "\"Trial version 1.0 (7 days left)\"", app.Until("(7 days left)"));
            Assert.Contains("about_buy_pro Button", app.Screen);

            // A restart with unchanged data must show no dialog, so the first-start dialogs appear
            // once per install.
            var again = app.Restart();
            Assert.DoesNotContain("dialog", again);
        }

        // A trial older than 7 days ends (the next start says so and the label falls back to the standard version),
        // unless the install predates the second-trial key: then it is restarted once for 7 days.
        [Theory]
        [InlineData(true, "Your trial of the Pro version has ended.", "Standard version")]
        [InlineData(false, "Your trial of the Pro version has been restarted for 7 days.", "Trial version")]
        public void TrialOver_NextStartEndsOrRestartsIt(bool secondTrialRecorded, string dialog, string label)
        {
            // Start() leaves the trial running. The backdating happens at the restart, whose first
            // screen carries the dialog under test.
            using var app = Start();
            Assert.Contains(dialog, app.Restart(TrialStartedDaysAgo(8, secondTrialRecorded)));
            app.Run("tap ok");
            // Only the start of the label is compared, so the version and any days-left text go
            // unchecked.
            Assert.Contains(Label + "\"" + label, About(app));
            // A further restart shows no dialog, because the ended or restarted trial is announced
            // only once.
            Assert.DoesNotContain("dialog", app.Restart());
        }

        [Fact]
        public void OwnedPro_LabelSaysPro_AndBuyIsHidden()
        {
            // The owned flag is set before the fixture starts so that the first start already sees
            // Pro.
            InAppBillingServiceConnection.SetOwnedForTest("proversion", true);
            try
            {
                using var app = new AppFixture();
                // An owned Pro version shows no trial dialog, so only the tracking dialog remains
                // and one tap on ok is enough.
                Assert.DoesNotContain("trial", app.Screen);
                app.Run("tap ok");
                var about = About(app);
                Assert.Contains(Label + "\"Pro version 1.0\"", about);
                Assert.DoesNotContain("about_buy_pro", about);
                Assert.DoesNotContain("trial", about);
            }
            finally
            {
                InAppBillingServiceConnection.SetOwnedForTest("proversion", false);
            }
        }

        // Outside the trial a Pro command shows the buy dialog; its buy button asks the store, which answers unpaid:
        // the feature stays locked. The About screen's buy button shows the same dialog.
        [Fact]
        public void BuyPro_OutsideTrial_AsksTheStore_AndStaysLocked()
        {
            using var app = Start(trialOver: true);
            app.Run("up");
            // nav_groups is a Pro command, so with the trial over it opens the buy dialog instead
            // of its screen.
            var prompt = app.Run("tap nav_groups");
            Assert.Contains("dialog_message TextView \"This feature is part of the Pro version.\"", prompt);
            // buy_pro returns to the overview with no dialog. The store's unpaid answer arrives in
            // the background, so the log line is polled for.
            var after = app.Run("tap buy_pro");
            Assert.Contains("OverviewView", after);
            Assert.DoesNotContain("dialog", after);
            Assert.True(Logged("InAppBillingProvider: purchase of 'proversion' was not completed."));

            // The label still says Standard, so the failed purchase unlocked nothing.
            Assert.Contains(Label + "\"Standard version 1.0\"", app.Run("tap nav_about"));
            Assert.Contains("This feature is part of the Pro version.", app.Run("tap about_buy_pro"));
            // ok closes the buy dialog and returns to About with the label unchanged.
            Assert.Contains(Label + "\"Standard version 1.0\"", app.Run("tap ok"));
        }

        [Fact]
        public void RestorePurchase_ReportsFailure()
        {
            using var app = Start();
            About(app);
            // The failure message is matched only up to its first sentence.
            Assert.Contains("Message TextView \"Restoring purchases failed.", app.Run("tap about_restore_purchase"));
        }

        [Theory]
        [InlineData("XXXXX")]
        [InlineData("")]
        public void Voucher_WrongOrEmptyCode_IsRefused(string code)
        {
            using var app = Start();
            About(app);
            app.Run("tap about_show_voucher");
            // The address is filled in first. Then done on the code field submits the pair, as the
            // redeem button does in the next test.
            app.Run("type View_About_EditTitleEditText jane@contoso.test");
            app.Run("type View_About_VoucherCodeEditText " + code);
            Assert.Contains("Message TextView \"At least one selected upgrade code does not exist.\"", app.Run("done View_About_VoucherCodeEditText"));
            // A refused code must not reach billing, so no purchase attempt names the voucher
            // product in the log.
            Assert.DoesNotContain("proversionvoucher", Log());
        }

        [Fact]
        public void Voucher_RightCode_GoesOnToTheVoucherPurchase()
        {
            using var app = Start(trialOver: true);
            About(app);
            app.Run("tap about_show_voucher");
            app.Run("type View_About_EditTitleEditText Jane@Contoso.test");
            // The code is generated for the lower-case address while a mixed-case address is
            // typed, so the app is expected to accept it regardless of the address's case.
            app.Run("type View_About_VoucherCodeEditText " + new VoucherService().GenerateVoucher("jane@contoso.test"));
            // Once accepted, the voucher panel closes and the voucher product goes to billing.
            // Billing answers unpaid, so the label stays Standard.
            var screen = app.Run("tap about_redeem_voucher");
            Assert.DoesNotContain("dialog", screen);
            Assert.DoesNotContain("about_voucher_layout", screen);
            Assert.Contains(Label + "\"Standard version 1.0\"", screen);
            Assert.True(Logged("InAppBillingProvider: purchase of 'proversionvoucher' was not completed."));
        }

        [Fact]
        public void TrackingCheckbox_TurnsTrackingOffAndOn_KeptAcrossStarts()
        {
            using var app = Start();
            // Tracking is on after a fresh install whose tracking dialog was closed with ok.
            Assert.Contains(Tracking + "true", About(app));
            Assert.Contains(Tracking + "false", app.Run("check View_About_ToggleAnalyticTrackingCheckBox"));
            // Each restart checks that the choice was stored, not just held by the running app.
            app.Restart();
            Assert.Contains(Tracking + "false", About(app));
            Assert.Contains(Tracking + "true", app.Run("check View_About_ToggleAnalyticTrackingCheckBox"));
            app.Restart();
            Assert.Contains(Tracking + "true", About(app));
        }

        [Fact]
        public void Links_BuildMailBrowserAndStoreIntents()
        {
            using var app = Start();
            About(app);
            // The feedback subject is matched only up to its first sentence. The support subject
            // is matched with the app name, version and platform it carries.
            Assert.Contains("act=android.intent.action.SEND typ=message/rfc822 flg=0x10000000 extras=Bundle[{android.intent.extra.EMAIL=[feedback@example.com], android.intent.extra.SUBJECT=I have some feedback. ",
                app.Run("tap View_About_SendFeedbackTextView"));
            Assert.Contains("android.intent.extra.EMAIL=[support@example.com], android.intent.extra.SUBJECT=I need your support. Mobile Azure Manager 1.0 (Android)",
                app.Run("tap View_About_ContactSupportTextView"));
            // Rate opens the store page through a market URI with the app's package name; privacy
            // and imprint open web pages.
            Assert.Contains("intent: Intent { act=android.intent.action.VIEW dat=market://details?id=com.Elnono.MobileAzureManager.Droid }", app.Run("tap View_About_RateAppTextView"));
            Assert.Contains("intent: Intent { act=android.intent.action.VIEW dat=https://example.com/privacy }", app.Run("tap View_About_OpenPrivacyTextView"));
            Assert.Contains("intent: Intent { act=android.intent.action.VIEW dat=https://example.com/imprint }", app.Run("tap View_About_OpenImprintTextView"));
        }

        // After a confirmation the log is mailed through a chooser; the attachment is today's log, which the mail
        // app reads through the app's CachedFileProvider.
        [Fact]
        public void SendLog_MailsTodaysLog_ThroughCachedFileProvider()
        {
            using var app = Start();
            About(app);
            // The first tap only asks for confirmation, and OK then opens the chooser.
            Assert.Contains("dialog \"Unexpected error\"", app.Run("tap View_About_SendLogTextView"));
            Assert.Contains("act=android.intent.action.CHOOSER", app.Run("tap OK"));

            // The chooser is the last intent sent outside the app, and its ExtraIntent holds the
            // mail intent it offers.
            var mail = (Intent)AndroidHost.OutsideIntents.Last().GetParcelableExtra(Intent.ExtraIntent);
            Assert.Equal("message/rfc822", mail.Type);
            var attachment = (Android.Net.Uri)mail.GetParcelableExtra(Intent.ExtraStream);
            // The file name is the local date as year_month_day plus _Default.log, the same
            // pattern Log() searches for.
            Assert.Equal($"content://com.Elnono.MobileAzureManager.Droid.CachedFileProvider/{DateTime.Now:yyyy_MM_dd}_Default.log", attachment.ToString());
            // Reading through the ContentResolver goes through the provider, which shows that it
            // serves the file's content and not just a name.
            using var reader = new StreamReader(Android.App.Application.Context.ContentResolver.OpenInputStream(attachment));
            Assert.Contains("Application start @", reader.ReadToEnd());
        }

        // Without today's log file the app offers nothing to send: no dialog, no mail.
        [Fact]
        public void SendLog_WithoutLogFile_SendsNothing()
        {
            using var app = Start();
            About(app);
            // Deleting the whole Documents folder takes today's log with it, and nothing after
            // this line reads the log.
            Directory.Delete(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Documents"), true);
            var screen = app.Run("tap View_About_SendLogTextView");
            Assert.DoesNotContain("dialog", screen);
            Assert.DoesNotContain("intent:", screen);
        }
    }
}
