namespace Elnono.MobileAzureManager.Core.Messages
{
    using Cirrious.MvvmCross.Plugins.Messenger;

    /// <summary>
    /// Message will appear wenn the flyout menu should be toggled.
    /// </summary>
    public class ToggleFlyoutMenuMessage : MvxMessage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        public ToggleFlyoutMenuMessage(object sender)
            : base(sender)
        {
        }
    }
}
