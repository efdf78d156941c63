/*
 * MvvmCross messenger message about items of type T; NewItem and DeletedItem stay default(T) until
 * the sender sets them.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Elnono.MobileAzureManager.Core
{
    public class ItemAddedOrDeletedMessage<T> : MvxMessage
    {
        public ItemAddedOrDeletedMessage(object sender)
            : base(sender)
        {
        }

        public T NewItem { get; set; }

        public T DeletedItem { get; set; }
    }
}
