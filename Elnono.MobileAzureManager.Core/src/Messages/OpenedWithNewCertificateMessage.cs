namespace Elnono.MobileAzureManager.Core.Messages
{
    using Cirrious.MvvmCross.Plugins.Messenger;

    /// <summary>
    /// Message will appear if app got opened with a new certificate file.
    /// </summary>
    public class OpenedWithNewCertificateMessage : MvxMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenedWithNewCertificateMessage" /> class.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="filecontent">The filecontent as a base64 string.</param>
        public OpenedWithNewCertificateMessage(object sender, string filecontent)
            : base(sender)
        {
            // Base64 text of the opened certificate file, passed through undecoded.
            Content = filecontent;
        }

        /// <summary>
        /// Gets or sets the filecontent as a base64 string.
        /// </summary>
        /// <value>
        /// The filecontent.
        /// </value>
        public string Content { get; private set; }
    }
}
