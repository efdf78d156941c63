namespace Elnono.MobileAzureManager.Core.Messages
{
    using System.Collections.Generic;
    using System.Linq;
    using Cirrious.MvvmCross.Plugins.Messenger;
    using Models;

    /// <summary>
    /// Message will appear wenn a (custom) group in the collection got updated (items added or removed).
    /// </summary>
    public class GroupUpdatedMessage : MvxMessage
    {
        #region Fields

        /// <summary>
        /// The added and removed sequences are kept as passed and may be null; the Has properties
        /// and the clone methods treat null the same as an empty sequence.
        /// </summary>
        private readonly string _groupTag;
        private readonly IEnumerable<VirtualMachine> _addedItems;
        private readonly IEnumerable<VirtualMachine> _removedItems;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="groupTag">The group tag.</param>
        /// <param name="addedItems">The added items.</param>
        /// <param name="removedItems">The removed items.</param>
        public GroupUpdatedMessage(object sender, string groupTag, IEnumerable<VirtualMachine> addedItems, IEnumerable<VirtualMachine> removedItems)
            : base(sender)
        {
            _groupTag = groupTag;
            _addedItems = addedItems;
            _removedItems = removedItems;
        }

        #region Properties

        /// <summary>
        /// Gets the group tag.
        /// </summary>
        /// <value>
        /// The group tag.
        /// </value>
        public string GroupTag
        {
            get { return _groupTag; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has added items.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has added items; otherwise, <c>false</c>.
        /// </value>
        public bool HasAddedItems
        {
            // Any() enumerates the sequence, so a lazy query passed in is re-run on each access
            // and again by the clone methods.
            get { return _addedItems != null && _addedItems.Any(); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has removed items.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has removed items; otherwise, <c>false</c>.
        /// </value>
        public bool HasRemovedItems
        {
            get { return _removedItems != null && _removedItems.Any(); }
        }
        #endregion

        /// <summary>
        /// Returns a cloned list of added items.
        /// </summary>
        /// <returns>A cloned list of the added items.</returns>
        public IList<VirtualMachine> GetAddedItemClones()
        {
            if (_addedItems != null)
            {
                // Each subscriber gets its own list of cloned machines, so changing one does not
                // affect the sender or other handlers.
                return _addedItems.Select(vm => vm.Clone()).ToList();
            }

            // Returns null, not an empty list, when no added sequence was given; callers must
            // check for null.
            return null;
        }

        /// <summary>
        /// Returns a cloned list of removed items.
        /// </summary>
        /// <returns>A cloned list of the removed items.</returns>
        public IList<VirtualMachine> GetRemovedItemClones()
        {
            if (_removedItems != null)
            {
                return _removedItems.Select(vm => vm.Clone()).ToList();
            }

            // Returns null, not an empty list, when no removed sequence was given.
            return null;
        }
    }
}
