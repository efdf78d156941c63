using Android.Views;
using Android.Widget;

namespace Elnono.MobileAzureManager.Droid.Common
{
    public static class ListViewExtensions
    {
        // Lets a list sit inside a scrolling page: its height becomes that of all its rows (and the dividers between them).
        public static void Expand(this ListView listView)
        {
            var adapter = listView.Adapter;
            if (adapter == null) return;
            int height = 0;
            for (int i = 0; i < adapter.Count; i++)
            {
                var row = adapter.GetView(i, null, listView);
                row.Measure(0, 0);
                height += row.MeasuredHeight;
            }
            var parameters = listView.LayoutParameters;
            if (parameters == null) return;
            parameters.Height = height + listView.DividerHeight * (adapter.Count - 1);
            listView.LayoutParameters = parameters;
            listView.RequestLayout();
        }
    }
}
