using System;
using System.Windows.Input;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Util;

namespace Elnono.MobileAzureManager.Droid.Controls
{
    // Pull to refresh with a bindable command: a pull runs RefreshCommand (when it can run) and ends the pull spinner.
    public class BindableSwipeRefreshLayout : SwipeRefreshLayout
    {
        public BindableSwipeRefreshLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Refresh += OnRefresh;
        }

        public ICommand RefreshCommand { get; set; }

        private void OnRefresh(object sender, EventArgs e)
        {
            if (RefreshCommand != null && RefreshCommand.CanExecute(null)) RefreshCommand.Execute(null);
            Refreshing = false;
        }
    }
}
