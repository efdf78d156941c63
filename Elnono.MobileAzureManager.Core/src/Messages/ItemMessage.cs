namespace Elnono.MobileAzureManager.Core.Messages
{
    using System.Collections.Generic;
    using System.Linq;
    using Cirrious.MvvmCross.Plugins.Messenger;
    using Models;

    /// <summary>
    /// Generic message for items.
    /// </summary>
    public abstract class ItemMessage<TItem> : MvxMessage
        where TItem : ICloneable<TItem>
    {
        /// <summary>
        /// Gets the Item.
        /// </summary>
        protected IList<TItem> Items { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemMessage{TItem}" /> class.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="item">Changed item.</param>
        protected ItemMessage(object sender, IList<TItem> item)
            : base(sender)
        {
            // The list is kept by reference; subscribers should read it through GetItemsCopy.
            Items = item;
        }

        /// <summary>
        /// Gets a copy of the item(s).
        /// </summary>
        public IList<TItem> GetItemsCopy()
        {
            if (Items == null)
            {
                return null;
            }

            // Every item is cloned into a new list, so each subscriber can change its copy without
            // touching the shared items. Returns null when no list was given.
            return Items.Select(item => item.Clone()).ToList();
        }
    }
}
