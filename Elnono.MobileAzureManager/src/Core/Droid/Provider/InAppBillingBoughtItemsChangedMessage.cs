using Cirrious.MvvmCross.Plugins.Messenger;

namespace Elnono.MobileAzureManager.Core.Droid.Provider
{
    /// <summary>
    /// Published by InAppBillingProvider when the products the user owns have changed.
    /// </summary>
    public class InAppBillingBoughtItemsChangedMessage : MvxMessage
    {
        public InAppBillingBoughtItemsChangedMessage(object sender)
            : base(sender)
        {
        }
    }
}
