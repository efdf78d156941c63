namespace Elnono.MobileAzureManager.Core.Messages
{
    using System.Collections.Generic;
    using Cirrious.MvvmCross.Plugins.Messenger;
    using Models;

    /// <summary>
    /// Message will appear wenn you have one or more azure subscriptions in app.
    /// </summary>
    public class ActiveSubscriptionFoundMessage : MvxMessage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="subscriptions">The subscription.</param>
        public ActiveSubscriptionFoundMessage(object sender, IList<Subscription> subscriptions)
            : base(sender)
        {
            // The list reference is stored as given, not copied, so every subscriber shares the
            // same instance with the sender.
            this.Subscriptions = subscriptions;
        }

        /// <summary>
        /// Contains the found subscriptions.
        /// </summary>
        public IList<Subscription> Subscriptions { get; private set; }
    }
}
