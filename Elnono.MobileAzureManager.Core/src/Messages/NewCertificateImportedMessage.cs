namespace Elnono.MobileAzureManager.Core.Messages
{
    using Cirrious.MvvmCross.Plugins.Messenger;

    /// <summary>
    /// Message will appear if a new certificate was imported from a .pfx file.
    /// </summary>
    public class NewCertificateImportedMessage : MvxMessage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        public NewCertificateImportedMessage(object sender) 
            : base(sender)
        {     
        }
    }
}
