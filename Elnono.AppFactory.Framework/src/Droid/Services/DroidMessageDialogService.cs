/*
 * Shows Android alert dialogs on the current top activity, which is resolved through the MvvmCross
 * container on every call. Each public method builds an AlertDialog.Builder and passes it to
 * ShowDialogAsync, which holds a one-slot semaphore while creating and showing the dialog.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;

namespace Elnono.AppFactory.Framework.Droid.Services
{
    public class DroidMessageDialogService : Elnono.AppFactory.Framework.Services.BaseMessageDialogService
    {
        /// <summary>
        /// With an initial count of one, this semaphore acts as a mutex shared by all calls on this
        /// instance.
        /// </summary>
        protected readonly SemaphoreSlim Sempahore = new SemaphoreSlim(1);
        
        public async override Task ShowAsync(string message)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

			// With no top activity there is nothing to attach the dialog to, so the call returns
			// without showing or logging anything.
			if (activity == null)
				return;
            var dialog = new AlertDialog
                .Builder(activity)
                .SetMessage(message);

			await ShowDialogAsync(dialog);
        }


        public async override Task ShowAsync(string title, string message)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

			if (activity == null)
				return;
            var dialog = new AlertDialog
                .Builder(activity)
                .SetMessage(message)
                .SetTitle(title);

			await ShowDialogAsync(dialog);
        }
        
        public async override Task ShowConfirmDialogAsync(string title, string message, string yesLabel, string noLabel, Func<bool, Task> action)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

			if (activity == null)
				return;
            var dialog = new AlertDialog
                .Builder(activity)
                .SetMessage(message)
                .SetTitle(title)
                .SetPositiveButton(yesLabel, (EventHandler<DialogClickEventArgs>)(async (sender, args) => await action(true)))
                .SetNegativeButton(noLabel, (EventHandler<DialogClickEventArgs>)(async (object s, DialogClickEventArgs e) => await action(false)));

			await ShowDialogAsync(dialog);
        }

		protected virtual async Task ShowDialogAsync(AlertDialog.Builder dialog)
		{
			await Sempahore.WaitAsync ();
			try
			{

				dialog.Create();
				dialog.Show();
			}
			catch (Exception)
			{
				// Failures in Create or Show are logged and not rethrown.
				Dalveno.Logger.LogError ("DroidMessageDialogService Can not Show Dialog!");
			}
			finally
			{
				// Releasing in finally keeps a failed show from blocking later dialogs.
				Sempahore.Release ();
			}

		}
	}
}
