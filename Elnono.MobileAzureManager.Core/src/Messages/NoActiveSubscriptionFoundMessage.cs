namespace Elnono.MobileAzureManager.Core.Messages
{
    using Cirrious.MvvmCross.Plugins.Messenger;

    /// <summary>
    /// Message will appear if you have no azure subscriptions in app.
    /// </summary>
    public class NoActiveSubscriptionFoundMessage : MvxMessage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        public NoActiveSubscriptionFoundMessage(object sender)
            : base(sender)
        {
        }
    }
}
