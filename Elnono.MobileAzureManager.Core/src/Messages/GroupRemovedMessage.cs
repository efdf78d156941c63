namespace Elnono.MobileAzureManager.Core.Messages
{
    using Cirrious.MvvmCross.Plugins.Messenger;

    /// <summary>
    /// Message will appear wenn a (custom) group in the collection got removed.
    /// </summary>
    public class GroupRemovedMessage : MvxMessage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="groupKey">The group key.</param>
        public GroupRemovedMessage(object sender, string groupKey)
            : base(sender)
        {
            // The key of the removed group, passed through unchanged; it may be null if the sender
            // gave null.
            GroupKey = groupKey;
        }

        /// <summary>
        /// Contains the group key of the removed group.
        /// </summary>
        public string GroupKey { get; private set; }
    }
}
