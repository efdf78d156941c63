namespace Elnono.MobileAzureManager.Core.Messages
{
    using Cirrious.MvvmCross.Plugins.Messenger;

    /// <summary>
    /// Message will appear if a certificate got removed.
    /// </summary>
    public class CertificateGotRemovedMessage : MvxMessage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        public CertificateGotRemovedMessage(object sender)
            : base(sender)
        {
        }
    }
}
