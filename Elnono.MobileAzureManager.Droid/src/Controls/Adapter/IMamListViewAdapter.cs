/*
 * A contract for list adapters that run a command on the item at a position.
 */
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Droid.Controls.Adapter
{
    public interface IMamListViewAdapter
    {
        bool ExecuteCommandOnItem(int position);
    }
}
