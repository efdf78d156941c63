namespace Elnono.MobileAzureManager.Core.Messages
{
    using Cirrious.MvvmCross.Plugins.Messenger;

    /// <summary>
    /// Message will appear if the license state changed.
    /// </summary>
    public class LicenseChangedMessage : MvxMessage
    {
        /// <summary>
        /// Says which kind of license change occurred; subscribers branch on it.
        /// </summary>
        public LicenseChangedMessageType Type { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="type">The kind of license change.</param>
        public LicenseChangedMessage(object sender, LicenseChangedMessageType type)
            : base(sender)
        {
            Type = type;
        }

#if UNBUILT // the top-level LicenseChangedMessageType (LicenseChangedMessageType.cs) is the one built; every publisher and subscriber uses it
        /// <summary>
        /// A nested enum, so outside this class it is written
        /// LicenseChangedMessage.LicenseChangedMessageType.
        /// </summary>
        public enum LicenseChangedMessageType
        {
            TrialStarted,
            TrialStopped,
            TrialRestarted,
            ProVersionBought, 
            Paused
        }
#endif
    }
}
