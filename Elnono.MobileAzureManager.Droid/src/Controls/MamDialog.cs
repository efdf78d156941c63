/*
 * Shows a full-screen dialog whose layout is picked by a custom dialog key, and lets the caller
 * await the moment the user closes it. The key constructor, or Show(key), finds the current top
 * activity. When that activity is a MamActivity it takes its view model. It then makes the window
 * fill the screen, blocks cancelling, sets the layout matching the key, and wires whichever of the
 * ok and buy-pro buttons that layout contains. Show(key) returns a task that finishes on the
 * dialog's DismissEvent, which an ok click, a buy-pro click or the back key triggers.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;




using Elnono.MobileAzureManager.Core.ViewModels;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Elnono.MobileAzureManager.Droid.Activities;
using Elnono.AppFactory.Framework.Core.Services;
using Elnono.MobileAzureManager.Core;
using Elnono.MobileAzureManager.Core.Droid.Common;
using System.Threading.Tasks;
using Android.Support.V7.App;

namespace Elnono.MobileAzureManager.Droid.Controls
{
	/// <summary>
	/// A Cusom dialog for mam
	/// </summary>
	public sealed class MamDialog : AppCompatDialog, IMamDialog
    {
		#region Members

		/// <summary>
		/// Set only when the top activity is a MamActivity with a view model, and read only by the
		/// buy-pro click handler.
		/// </summary>
		private MamViewModel _viewModel;

		#endregion

		#region Constructor

		/// <summary>
		/// Attaches to whatever activity MvvmCross reports as the top one and sets no content, so
		/// Show(key) is what gives this instance a layout.
		/// </summary>
		public MamDialog() : base(Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity) 
		{
			
		}

		public MamDialog(Context context, int theme) : base(context, theme)
		{

		}

		/// <summary>
		/// Uses the transparent dialog style with the same full-screen, non-cancelable setup as
		/// InitializeWithKey, but inflates no layout.
		/// </summary>
		public MamDialog(Context context) : base(context, Resource.Style.MyTransparentDialog)
		{
			Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			this.SetCancelable(false);
			this.SetCanceledOnTouchOutside(false);
		}

		/// <summary>
		/// Builds the content at once from the key, so the dialog is ready before Show() is called.
		/// </summary>
		public MamDialog(CustomDialogKey key) : base(Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity)
		{
			InitializeWithKey(key);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Keys are matched by their Key value, so any key object carrying the same Key picks the
		/// same layout; ProFeatureIsCoomingSoon and every unmatched key throw ArgumentException
		/// before any content is set.
		/// </summary>
		private void InitializeWithKey(CustomDialogKey key)
		{

			var currentActivity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity as MamActivity;
			if (currentActivity != null && currentActivity.ViewModel != null)
			{
				_viewModel = currentActivity.ViewModel;
			}

			Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			this.SetCancelable(false);
			this.SetCanceledOnTouchOutside(false);

			if (key.Key == MamCustomDialogKeys.ProFeatureIsCoomingSoon.Key)
			{
				throw new ArgumentException(string.Format("Custom dialog '{0}' is not implemented!", key.Key));
			}
			else if (key.Key == MamCustomDialogKeys.AzureConflict.Key)
			{
				this.SetContentView(Resource.Layout.my_dialog_azure);
			}
			else if (key.Key == MamCustomDialogKeys.BuyProVersion.Key)
			{
				this.SetContentView(Resource.Layout.my_dialog_pro_buying);
			}
			else if (key.Key == MamCustomDialogKeys.ProVersionBought.Key)
			{
				this.SetContentView(Resource.Layout.my_dialog_pro_bought);
			}
			else if (key.Key == MamCustomDialogKeys.TrialVersionStarted.Key)
			{
				this.SetContentView(Resource.Layout.my_dialog_trial_started);
			}
			else if (key.Key == MamCustomDialogKeys.TrialVersionEnded.Key)
			{
				this.SetContentView(Resource.Layout.my_dialog_trial_ended);
			}
			else if (key.Key == MamCustomDialogKeys.TrialVersionRestarted.Key)
			{
				this.SetContentView(Resource.Layout.my_dialog_trial_restarted);
			}
			else
			{
				throw new ArgumentException(string.Format("Custom dialog '{0}' is not implemented!", key.Key));
			}
			
			/* Click listeners */
			var buttonOk = FindViewById<Button>(Resource.Id.ok);
			var buttonBuyPro = FindViewById<Button>(Resource.Id.buy_pro);

			if (buttonOk != null)
			{
				buttonOk.Click += (object sender, EventArgs args) =>
				{
					this.Dismiss();
				};
			}
			if (buttonBuyPro != null)
			{
				buttonBuyPro.Click += (object sender, EventArgs e) =>
				{
					// Runs the purchase command with a null parameter and then dismisses, which
					// also completes a pending Show(key) task.
					_viewModel.PurchaseProVersionWithoutDialogCommand.Execute(null);
					this.Dismiss();
				};
			}
		}

		/// <summary>
		/// The dialog is made non-cancelable, yet back still closes it through Dismiss, so
		/// DismissEvent fires and an awaiting Show(key) resumes.
		/// </summary>
		public override void OnBackPressed()
		{
			this.Dismiss();
		}

		/// <summary>
		/// Completes only after the dialog is dismissed, not when it appears; an exception from
		/// InitializeWithKey surfaces through the returned task.
		/// </summary>
		public async Task Show(CustomDialogKey key)
		{
			// TrySetResult is used, so a second dismissal raised while the handler is still
			// attached does not throw.
			TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

			EventHandler dismissHandler = delegate { 
				tcs.TrySetResult(true);
			};

			// Show this dialog
			this.Show();

			this.DismissEvent += dismissHandler;

			// The layout is set after the dialog is already showing, and the dismiss handler is
			// attached before that.
			this.InitializeWithKey(key);

			await tcs.Task;

			// Detaches the handler so later dismissals of this same instance no longer reach this
			// finished completion source.
			this.DismissEvent -= dismissHandler;
		}


		#endregion
	}
}
