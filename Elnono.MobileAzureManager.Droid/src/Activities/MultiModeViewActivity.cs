/*
 * Provides a portrait-locked base screen. OnCreate builds a full-screen loading dialog that taps
 * cannot close. OnPostCreate turns the layout's toolbar into the action bar. The options menu is
 * filled through an overridable hook. OnDestroy dismisses and drops the dialog.
 */
namespace Elnono.MobileAzureManager.Droid.Activities
{
    using Android.App;
    using Android.Content.PM;
    using Android.OS;
    using Android.Support.V7.Widget;
    using Android.Views;

    // Base of the screens whose view models switch between modes (MamMultiModeViewModel, not a MamViewModel): the
    // toolbar as action bar, a full-screen loading dialog the screen shows and hides itself, and its own menu.
    public class MultiModeViewActivity : Core.Droid.Activities.MvxActionBarActivity
    {
        public Dialog FullScreenLoadingDialog { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestedOrientation = ScreenOrientation.Portrait;

            // Neither the back button nor a tap outside can close this dialog, so the screen must
            // hide it itself.
            FullScreenLoadingDialog = new Dialog(this, Resource.Style.FullscreenLoadingIndicator);
            FullScreenLoadingDialog.SetCancelable(false);
            FullScreenLoadingDialog.SetCanceledOnTouchOutside(false);
            FullScreenLoadingDialog.SetContentView(LayoutInflater.Inflate(Resource.Layout.FullscreenLoading, null));
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);

            // Looked up in OnPostCreate, after a subclass's OnCreate has set its content view; a
            // layout without this toolbar keeps its default action bar.
            var toolbar = FindViewById<Toolbar>(Resource.Id.materialToolbar);
            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The hook runs before the base call, so a subclass's items are in the menu before it
            // is shown.
            CreateCustomMenu(menu);
            return base.OnCreateOptionsMenu(menu);
        }

        protected virtual void CreateCustomMenu(IMenu menu)
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The dialog is dismissed so that a still-showing dialog does not outlive its
            // activity's window.
            FullScreenLoadingDialog.Dismiss();
            FullScreenLoadingDialog = null;
        }
    }
}
