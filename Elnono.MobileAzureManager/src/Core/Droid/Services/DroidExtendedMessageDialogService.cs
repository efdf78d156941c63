/*
 * Shows Android alert dialogs for the app and reacts to license changes by logging, tracking and
 * showing a matching custom dialog. Each plain dialog is built with an AlertDialog.Builder on the
 * current top activity and handed to ShowDialogAsync, whose task completes only when the dialog is
 * dismissed. Custom dialogs go through ShowCustomConfirmDialogAsync, where a one-slot semaphore
 * lets only one run at a time. The ResourceKey overloads resolve their strings first and then call
 * the string-based methods.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Support.V7.App;
using Cirrious.CrossCore;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Provider;
using Elnono.AppFactory.Framework.Core.Services;
using Elnono.MobileAzureManager.Core.Droid.Common;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.MvvmCross.Plugins.Messenger;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Elnono.MobileAzureManager.Core.Droid.Services
{
    public class DroidExtendedMessageDialogService : IMessageDialogService
    {
        /// <summary>
        /// Process-wide flag completed by NotifiyAppIsLoaded; nothing in this class awaits it.
        /// </summary>
        private static readonly TaskCompletionSource<bool> AppIsLoaded = new TaskCompletionSource<bool>();

        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Holding the token keeps the messenger subscription alive; MvvmCross drops a subscription
        /// once its token is garbage collected.
        /// </summary>
        private readonly MvxSubscriptionToken _lincenseChangedToken;

        /// <summary>
        /// Starts with one free slot, so custom dialogs queue and appear one after another instead
        /// of stacking.
        /// </summary>
        protected readonly SemaphoreSlim Sempahore = new SemaphoreSlim(1);

        public static void NotifiyAppIsLoaded()
        {
            // TrySetResult rather than SetResult, so calling this a second time is a silent no-op
            // instead of throwing.
            AppIsLoaded.TrySetResult(true);
        }

        public DroidExtendedMessageDialogService(IMvxMessenger messenger)
        {
            _messenger = messenger;
            _lincenseChangedToken = messenger.Subscribe<LicenseChangedMessage>(OnLicenseChangedMessageReceived);
        }

        /// <summary>
        /// Logs the new purchase status first, then tracks the change and shows the dialog for that
        /// type; a message type with no case does neither.
        /// </summary>
        private async void OnLicenseChangedMessageReceived(LicenseChangedMessage msg)
        {
            await LogLicenseInformation(msg.Type);

            switch (msg.Type)
            {
                case LicenseChangedMessageType.FreeRestart:
                    Dalveno.Tracker.TrackEvent("PurchaseStatusChanged", Dalveno.Platform.Name, "Free Restart");

                    await Dalveno.MessageDialog.ShowCustomDialogAsync(MamCustomDialogKeys.TrialVersionRestarted);
                    break;

                case LicenseChangedMessageType.FreeFirstStart:
                    Dalveno.Tracker.TrackEvent("PurchaseStatusChanged", Dalveno.Platform.Name, "Free");

                    await Dalveno.MessageDialog.ShowCustomDialogAsync(MamCustomDialogKeys.TrialVersionStarted);
                    break;

                // A tight expiry is tracked as "Standard" and shows the trial-ended dialog.
                case LicenseChangedMessageType.TightExpired:
                    Dalveno.Tracker.TrackEvent("PurchaseStatusChanged", Dalveno.Platform.Name, "Standard");

                    await Dalveno.MessageDialog.ShowCustomDialogAsync(MamCustomDialogKeys.TrialVersionEnded);
                    break;

                case LicenseChangedMessageType.Bought:
                    Dalveno.Tracker.TrackEvent("PurchaseStatusChanged", Dalveno.Platform.Name, "Pro");

                    await Dalveno.MessageDialog.ShowCustomDialogAsync(MamCustomDialogKeys.ProVersionBought);
                    break;

                case LicenseChangedMessageType.RefundedOrCanceled:
                    Dalveno.Tracker.TrackEvent("PurchaseStatusChanged", Dalveno.Platform.Name, "Voucher");

                    await Dalveno.MessageDialog.ShowCustomDialogAsync(MamCustomDialogKeys.ProVersionBought);
                    break;
            }
        }

        /// <summary>
        /// Builds one log line such as "DroidExtendedMessageDialogService: Bought-Dialog -&gt;
        /// Purchase status: &lt;status&gt;, ", awaiting the purchase service for the status.
        /// </summary>
        private static async Task LogLicenseInformation(LicenseChangedMessageType msgType)
        {
            var purchaseService = Mvx.Resolve<IExtendedPurchaseService>();
            var logInfoString = new Java.Lang.StringBuilder($"DroidExtendedMessageDialogService: {msgType}-Dialog -> ");
            logInfoString.Append($"Purchase status: {await purchaseService.GetPurchaseStatusAsync()}, ");

            Dalveno.Logger.LogInformation(logInfoString.ToString());
        }

        public async Task ShowCustomDialogAsync(CustomDialogKey key)
        {
            // Passes no callback; the confirm variant below never uses it in any case.
            await ShowCustomConfirmDialogAsync(key, null);
        }

        /// <summary>
        /// Waits for the semaphore, shows the dialog for key, and releases the slot in finally so a
        /// failure cannot block later custom dialogs.
        /// </summary>
        public async Task ShowCustomConfirmDialogAsync(CustomDialogKey key, Func<bool, Task> action)
        {
            await Sempahore.WaitAsync();
            try
            {
                #region Show dialog in a safe way

                try
                {
                    // Completed inside the main-thread delegate so this method waits until
                    // dialog.Show finishes, not just until the delegate is queued.
                    var tcs = new TaskCompletionSource<bool>();

                    TaskManager.WaitForResultFromMainThread(
                         async delegate
                         {
                             try
                             {
                                 var dialog = Mvx.Create<IMamDialog>();
                                 await dialog.Show(key);
                             }
                             finally
                             {
                                 // Set in finally so the awaiting caller resumes, and the
                                 // semaphore is released, even when creating or showing the dialog
                                 // throws.
                                 tcs.SetResult(true);
                             }

                             return true;
                         });

                    await tcs.Task;
                }
                catch (Exception e)
                {
                    // Only exceptions that reach this method's own await are logged here; the
                    // dialog is skipped and the method still returns normally.
                    Dalveno.Logger.LogError(e, "DroidExtendedMessageDialogService => ShowCustomConfirmDialogAsync");
                }
                #endregion
            }
            finally
            {
                Sempahore.Release();
            }
        }

        public async Task ShowAsync(string message)
        {
            Activity mainActivity;
            // When there is no top activity, nothing is shown and the returned task is already
            // complete.
            mainActivity = (Mvx.Resolve<IMvxAndroidCurrentTopActivity>() as IMvxAndroidCurrentTopActivity).Activity;

            if (mainActivity != null)
            {
                string buttonText = CoreStrings.Global_Ok;
                var builder = new AlertDialog.Builder(mainActivity);
                builder.SetMessage(message);
                builder.SetPositiveButton(buttonText, DoNothingClickHandler);

                await ShowDialogAsync(builder);
            }
        }

        public async Task ShowMultipleChoiceDialogAsync(string title, Action<DialogMultiChoiceClickEventArgs> confirmCallback, string[] items, bool[] checkedItems)
        {
            // Every item toggle calls confirmCallback with the click data and then closes the
            // dialog, so the user can make one choice per opening.
            EventHandler<DialogMultiChoiceClickEventArgs> mvxActionUICallback = null;
            mvxActionUICallback += delegate(object s, DialogMultiChoiceClickEventArgs e)
                    {
                        confirmCallback(e);

                        if (s is AlertDialog)
                            (s as AlertDialog).Dismiss();
                    };

            Activity mainActivity;
            mainActivity = (Mvx.Resolve<IMvxAndroidCurrentTopActivity>() as IMvxAndroidCurrentTopActivity).Activity;

            if (mainActivity != null)
            {
                string cancelText = CoreStrings.Global_Cancel;
                var builder = new AlertDialog.Builder(mainActivity);
                builder.SetMultiChoiceItems(items, checkedItems, mvxActionUICallback);
                builder.SetTitle(title);
                // Cancel only closes the dialog; confirmCallback is not called.
                builder.SetNegativeButton(cancelText, DoNothingClickHandler);

                await ShowDialogAsync(builder);
            }
        }

        public async Task ShowAsync(string title, string message)
        {
            Activity mainActivity;
            mainActivity = (Mvx.Resolve<IMvxAndroidCurrentTopActivity>() as IMvxAndroidCurrentTopActivity).Activity;

            if (mainActivity != null)
            {
                string buttonText = CoreStrings.Global_Ok;
                var builder = new AlertDialog.Builder(mainActivity);
                builder.SetMessage(message);
                builder.SetTitle(title);
                builder.SetPositiveButton(buttonText, DoNothingClickHandler);

                await ShowDialogAsync(builder);
            }
        }


        /// <summary>
        /// Shared no-op handler; the builder still needs one to add the button, and AlertDialog
        /// closes itself after a button click.
        /// </summary>
        private static void DoNothingClickHandler(object sender, DialogClickEventArgs e)
        {
        }

        public async Task ShowConfirmDialogAsync(string title, string message, string yesLabel, string noLabel
            , Func<bool, Task> action)
        {
            // Both start null, so each ?? below always creates the handler and stores it.
            EventHandler<DialogClickEventArgs> yes = null;
            EventHandler<DialogClickEventArgs> no = null;

            Activity mainActivity;
            mainActivity = (Mvx.Resolve<IMvxAndroidCurrentTopActivity>() as IMvxAndroidCurrentTopActivity).Activity;

            if (mainActivity != null)
            {
                var builder = new AlertDialog.Builder(mainActivity).SetMessage(message).SetTitle(title)
                    .SetPositiveButton(yesLabel, yes ?? (yes = async delegate(object s, DialogClickEventArgs args)
                    {
                        // Passes true for the positive button and false for the negative one; the
                        // dialog closes on the click, so the method's task can complete before
                        // action finishes.
                        await action.Invoke(true);
                    }))
                    .SetNegativeButton(noLabel, no ?? (no = async delegate(object s, DialogClickEventArgs args)
                    {
                        await action.Invoke(false);
                    }));

                await ShowDialogAsync(builder);
            }
        }

        /// <summary>
        /// Returns only after the dialog is dismissed, by any button, a multi-choice pick or a back
        /// press. Virtual, so a subclass can change how the built dialog is shown.
        /// </summary>
        protected virtual async Task ShowDialogAsync(AlertDialog.Builder builder)
        {
            AlertDialog dialog = null;

            var tcs = new TaskCompletionSource<bool>();

            // Setup dismiss handler to capture when the dialog is closed
            EventHandler dismissHandler = null;
            dismissHandler = (s, e) =>
            {
                // Unsubscribing first prevents a second dismissal from calling SetResult on an
                // already completed source, which would throw.
                dialog.DismissEvent -= dismissHandler; // Don't re-do this again!
                tcs.SetResult(true);
            };

            // The dialog is created and the handler attached before Show is scheduled, so no
            // dismissal can be missed.
            dialog = builder.Create();
            dialog.DismissEvent += dismissHandler;

            // Run show dialog on UI-Thread => see http://stackoverflow.com/a/18459742/1110562
            TaskManager.WaitForResultFromMainThread<object>(() =>
            {
                dialog.Show();
                return null;
            });

            // The call above is not awaited; completion here comes only from the dismiss handler.
            await tcs.Task;
        }

        public async Task ShowAsync(ResourceKey resourceKey)
        {
            // Looks up the localized text for resourceKey and shows it with a single OK button.
            await ShowAsync(Dalveno.Resources.GetString(resourceKey));
        }

        public async Task ShowConfirmDialogAsync(ResourceKey title, ResourceKey message, ResourceKey yesLabel, ResourceKey noLabel
            , Func<bool, Task> action)
        {
            // Resolves all four keys to strings and forwards action unchanged.
            await ShowConfirmDialogAsync(Dalveno.Resources.GetString(title), Dalveno.Resources.GetString(message),
                Dalveno.Resources.GetString(yesLabel), Dalveno.Resources.GetString(noLabel), action);
        }

        public async Task ShowConfirmDialogAsync(ResourceKey title, string message, ResourceKey yesLabel, ResourceKey noLabel
            , Func<bool, Task> action)
        {
            // Same as above, but the message is used as given rather than looked up.
            await ShowConfirmDialogAsync(Dalveno.Resources.GetString(title), message,
                Dalveno.Resources.GetString(yesLabel), Dalveno.Resources.GetString(noLabel), action);
        }

    }
}
