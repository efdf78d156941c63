namespace Elnono.MobileAzureManager.Core.Messages
{
    using Cirrious.MvvmCross.Plugins.Messenger;

    /// <summary>
    /// Message will appear if there is no connection.
    /// </summary>
    public class NoConnectionMessage : MvxMessage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        public NoConnectionMessage(object sender)
            : base(sender)
        {
        }
    }
}
