/*
 * Shows the About screen: a version label, a voucher code field, an analytics tracking checkbox,
 * and tappable labels that send logs or open mail drafts, web pages or the store listing. OnCreate
 * finds the controls and reads the package info. OnStart attaches the click and editor handlers.
 * OnPostCreate creates the view-model triggers and fills in the version label. The version label
 * and both mail subjects read the package info captured in OnCreate, and mail and web actions go
 * through a nested task helper that reports a missing target app with a dialog and a log entry.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Droid.Platform;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Droid.Extensions;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;
using Elnono.MobileAzureManager.Core.ViewModels;
using Exception = System.Exception;
using Uri = Android.Net.Uri;
using FrameworkStrings = Elnono.AppFactory.Framework.Core.Resources.CoreStrings;

namespace Elnono.MobileAzureManager.Droid.Views
{
    [Activity]
    public class AboutView : Activities.MamActivity
    {
        private TextView _versionInfoTextView;
        private TextView _sendLogTextView;
        private TextView _sendFeedbackTextView;
        private TextView _openPrivacyTextView;
        private TextView _openImprintTextView;
        private TextView _rateAppTextView;
        private TextView _contactSupportTextView;
        private CheckBox _trackingCheckbox;
        /// <summary>
        /// Package info is read once in OnCreate. Its VersionName feeds the version label and the
        /// mail subjects; when it is null, the subjects fall back to an empty version.
        /// </summary>
        private PackageInfo _version;
        private EditText _editText;

        public new AboutViewModel ViewModel
        {
            get { return base.ViewModel as AboutViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.View_About);

            // Get Controls
            _versionInfoTextView = FindView<TextView>(Resource.Id.View_About_VersionInfoTextView);
            _sendLogTextView = FindView<TextView>(Resource.Id.View_About_SendLogTextView);
            _sendFeedbackTextView = FindView<TextView>(Resource.Id.View_About_SendFeedbackTextView);
            _openPrivacyTextView = FindView<TextView>(Resource.Id.View_About_OpenPrivacyTextView);
            _openImprintTextView = FindView<TextView>(Resource.Id.View_About_OpenImprintTextView);
            _rateAppTextView = FindView<TextView>(Resource.Id.View_About_RateAppTextView);
            _contactSupportTextView = FindView<TextView>(Resource.Id.View_About_ContactSupportTextView);
            _trackingCheckbox = FindView<CheckBox>(Resource.Id.View_About_ToggleAnalyticTrackingCheckBox);
            _editText = FindView<EditText>(Resource.Id.View_About_VoucherCodeEditText);

            var editText = FindView<EditText>(Resource.Id.View_About_VoucherCodeEditText);
            // SrcAtop tints the field's background drawable with the accent color while keeping
            // the drawable's shape.
            editText.Background.SetColorFilter(Resources.GetColor(Resource.Color.accent), PorterDuff.Mode.SrcAtop);

            var editText2 = FindView<EditText>(Resource.Id.View_About_EditTitleEditText);
            editText2.Background.SetColorFilter(Resources.GetColor(Resource.Color.accent), PorterDuff.Mode.SrcAtop);

            // Set data
            _trackingCheckbox.Checked = !Dalveno.Tracker.IsDisabled;
            // Flag 0 requests only the basic package info, which includes the VersionName used
            // later.
            _version = PackageManager.GetPackageInfo(PackageName, 0);

            Title = GetString(Resource.String.NavBar_Title_About);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Each call hands Events an attach action and the matching detach action for the same
            // handler, so every += here has a -= counterpart.
            Events.Subscribe(
                () => { _editText.EditorAction += EditTextOnKeyDown; },
                () => { _editText.EditorAction -= EditTextOnKeyDown; }
                );


            Events.Subscribe(
                () => { _sendLogTextView.Click += SendLog; },
                () => { _sendLogTextView.Click -= SendLog; }
                );
            Events.Subscribe(
                () => { _sendFeedbackTextView.Click += SendFeedback; },
                () => { _sendFeedbackTextView.Click -= SendFeedback; }
                );
            Events.Subscribe(
                () => { _openPrivacyTextView.Click += OpenPrivacy; },
                () => { _openPrivacyTextView.Click -= OpenPrivacy; }
                );
            Events.Subscribe(
                () => { _openImprintTextView.Click += OpenImprint; },
                () => { _openImprintTextView.Click -= OpenImprint; }
                );
            Events.Subscribe(
                () => { _rateAppTextView.Click += RateApp; },
                () => { _rateAppTextView.Click -= RateApp; }
                );
            Events.Subscribe(
                () => { _contactSupportTextView.Click += ContactSupport; },
                () => { _contactSupportTextView.Click -= ContactSupport; }
                );
            Events.Subscribe(
                () => { _trackingCheckbox.Click += ToggleAnalyticsEnabled; },
                () => { _trackingCheckbox.Click -= ToggleAnalyticsEnabled; }
                );
        }

        /// <summary>
        /// Redeems the voucher when the keyboard's Done action fires, or when a hardware Enter key
        /// arrives while a view model is set. After a redeem the method returns without touching
        /// Handled; in every other case it sets Handled to false so the editor falls back to its
        /// default handling.
        /// </summary>
        private void EditTextOnKeyDown(object sender, TextView.EditorActionEventArgs e)
        {
            var ev = e.Event;
            // Redeem the voucher on the done action or the enter key
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done
                || (ev != null && ev.KeyCode == Keycode.Enter && ViewModel != null))
            {
                ViewModel.RedeemVoucherCommand.Execute(null);
                return;
            }

            e.Handled = false;
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // The triggers are set up after base.OnPostCreate, and the label is then filled once
            // directly, so it shows the current state before any trigger fires.
            CreateBindings();

            UpdateVersionNumberText();
        }

        private void CreateBindings()
        {
            var set = this.CreateBindingSet<AboutView, AboutViewModel>();
            // Any change to IsProVersion or IsTrialPeriod rebuilds the whole label, since either
            // one can change which format is used. The days left arrive after IsTrialPeriod, so
            // they rebuild it too.
            set.BindTrigger<AboutView, AboutViewModel, bool>(vm => vm.IsProVersion, isProVersion => UpdateVersionNumberText(), false);
            set.BindTrigger<AboutView, AboutViewModel, bool>(vm => vm.IsTrialPeriod, isTrialPeriod => UpdateVersionNumberText(), false);
            set.BindTrigger<AboutView, AboutViewModel, int>(vm => vm.TrialPeriodDaysLeft, daysLeft => UpdateVersionNumberText(), false);
            set.Apply();
        }

        /// <summary>
        /// Picks one of three label formats, checking trial before pro, so a pro flag during a
        /// trial still shows the trial text. For example, a trial with 5 days left formats the
        /// trial string with the version name and 5. The method returns without writing if the text
        /// view was not found or the package info is missing; a missing package info is also
        /// logged.
        /// </summary>
        private void UpdateVersionNumberText()
        {
            if (_versionInfoTextView == null)
                return;

            if (_version == null)
            {
                Dalveno.Logger.LogError("AboutView: UpdateVersionNumberText > _version was null!");
                return;
            }

            if (ViewModel.IsTrialPeriod)
                _versionInfoTextView.Text = string.Format(CoreStrings.View_About_Label_TrialVersion, _version.VersionName, ViewModel.TrialPeriodDaysLeft);
            else if (ViewModel.IsProVersion)
                _versionInfoTextView.Text = string.Format(CoreStrings.View_About_Label_ProVersion, _version.VersionName);
            else
                _versionInfoTextView.Text = string.Format(CoreStrings.View_About_Label_StandardVersion, _version.VersionName);
        }

        /// <summary>
        /// Flips the tracker's state, then sets the checkbox from the tracker's reported state, so
        /// the box shows what the tracker reports rather than only what the tap toggled.
        /// </summary>
        private void ToggleAnalyticsEnabled(object sender, EventArgs eventArgs)
        {
            if (Dalveno.Tracker.IsDisabled)
                Dalveno.Tracker.EnableTracking();
            else
                Dalveno.Tracker.DisableTracking();

            if (_trackingCheckbox != null)
                _trackingCheckbox.Checked = !Dalveno.Tracker.IsDisabled;
        }

        private void ContactSupport(object sender, EventArgs eventArgs)
        {
            // The subject is the label, the app name, the version and the platform name in
            // parentheses. With no package info the version slot is empty, which leaves two spaces
            // before the parenthesis.
            var subject = string.Format("{0} {1} {2} ({3})", CoreStrings.View_About_Label_SupportMailSubject, GetString(Resource.String.AppName),
                _version == null ? string.Empty : _version.VersionName, Dalveno.Platform.Name);
            var mailAdress = CoreStrings.View_About_Label_SupportMailAdress;

            // The body is empty, so SendMail adds no text extra, and the draft opens with only the
            // recipient and subject.
            var task = new PlatformTask();
            task.SendMail(subject, string.Empty, mailAdress);
        }

        private async void SendLog(object sender, EventArgs eventArgs)
        {
            // The send runs only when the resolved service is not null, and it receives an empty
            // string as its argument.
            var errorLogger = Mvx.Resolve<IErrorLogSendService>();
            if (errorLogger != null)
                await errorLogger.SendLog(string.Empty);
        }
        
        private void SendFeedback(object sender, EventArgs eventArgs)
        {
            // Same subject layout as ContactSupport, but the app name comes from the core strings
            // instead of the Android string resource.
            var subject = string.Format("{0} {1} {2} ({3})", CoreStrings.View_About_Label_FeedbackMailSubject,
                CoreStrings.Global_AppName,
                _version == null ? string.Empty : _version.VersionName, Dalveno.Platform.Name);
            var mailAdress = CoreStrings.View_About_Label_FeedbackMailAdress;

            var task = new PlatformTask();
            task.SendMail(subject, string.Empty, mailAdress);
        }

        /// <summary>
        /// Opens the privacy URL from the core strings through the nested task helper.
        /// </summary>
        private static async void OpenPrivacy(object sender, EventArgs eventArgs)
        {
            var uri= CoreStrings.View_About_Label_PrivacyUrl;

            var task = new PlatformTask();
            task.NavigateToWeb(uri);
        }

        /// <summary>
        /// Same as OpenPrivacy, but with the imprint URL.
        /// </summary>
        private static async void OpenImprint(object sender, EventArgs eventArgs)
        {
            var uri = CoreStrings.View_About_Label_ImprintUrl;

            var task = new PlatformTask();
            task.NavigateToWeb(uri);
        }

        private void RateApp(object sender, EventArgs eventArgs)
        {
            // The market scheme targets an installed store app. If no activity can handle it, the
            // intent is replaced with the store's web page for the same package id.
            var appPackageName = Application.Context.PackageName;
            var goToMarket = new Intent(Intent.ActionView, Uri.Parse(string.Format("market://details?id={0}", appPackageName)));
            if (goToMarket.ResolveActivity(PackageManager) == null)
            {
                goToMarket = new Intent(Intent.ActionView, Uri.Parse(string.Format("http://play.google.com/store/apps/details?id={0}", appPackageName)));
            }

            // Even the web intent may find no handler, so the start is guarded: the user sees a
            // not-supported dialog and the error is logged.
            try
            {
                StartActivity(goToMarket);
            }
            catch (ActivityNotFoundException e)
            {
                Dalveno.MessageDialog.ShowAsync(FrameworkStrings.UserMessage_DeviceNotSupportFunction_Title, FrameworkStrings.UserMessage_DeviceNotSupportFunction_Message);
                Dalveno.Logger.LogError(e, "RateApp()");
            }
        }

        /// <summary>
        /// Helper built on MvvmCross's MvxAndroidTask, whose StartActivity both methods use. Each
        /// method catches ActivityNotFoundException, shows the same not-supported dialog, then logs
        /// the error.
        /// </summary>
        private class PlatformTask : MvxAndroidTask
        {
            public void NavigateToWeb(string uri)
            {
                var intent = new Intent(Intent.ActionView, Uri.Parse(uri));
                try
                {
                    StartActivity(intent);
                }
                catch (ActivityNotFoundException e)
                {
                    Dalveno.MessageDialog.ShowAsync(FrameworkStrings.UserMessage_DeviceNotSupportFunction_Title, FrameworkStrings.UserMessage_DeviceNotSupportFunction_Message);
                    Dalveno.Logger.LogError(e, "NavigateToWeb {0}", uri);
                }
            }

            /// <summary>
            /// Recipients are a params array because the email extra takes an array of addresses.
            /// The message/rfc822 type asks for apps that handle mail, the body extra is added only
            /// when it has non-whitespace text, and NewTask is added to the intent's flags.
            /// </summary>
            public void SendMail(string subject, string body, params string[] recipients)
            {
                var emailIntent = new Intent(Intent.ActionSend);
                emailIntent.SetType("message/rfc822");
                emailIntent.PutExtra(Intent.ExtraEmail, recipients);
                emailIntent.PutExtra(Intent.ExtraSubject, subject);
                if (!string.IsNullOrWhiteSpace(body))
                    emailIntent.PutExtra(Intent.ExtraText, body);
                emailIntent.AddFlags(ActivityFlags.NewTask);
                
                try
                {
                    StartActivity(emailIntent);
                }
                catch (ActivityNotFoundException e)
                {
                    Dalveno.MessageDialog.ShowAsync(FrameworkStrings.UserMessage_DeviceNotSupportFunction_Title, FrameworkStrings.UserMessage_DeviceNotSupportFunction_Message);
                    Dalveno.Logger.LogError(e, "SendMail()");
                }
            }
        }
    }
}
