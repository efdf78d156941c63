namespace Elnono.MobileAzureManager.Core.Extension
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// List helpers that keep an IList in an order the caller defines.
    /// </summary>
    public static class IListExtension
    {
        /// <summary>
        /// Adds the specified item to the <see cref="IList{TItem}" /> in ascending order.
        /// </summary>
        /// <typeparam name="TItem">The item.</typeparam>
        /// <param name="list">The list.</param>
        /// <param name="item">The item.</param>
        /// <param name="comperator">The comperator.</param>
        public static void AddOrdered<TItem>(this IList<TItem> list, TItem item, Func<TItem, TItem, bool> comperator)
        {
            // A duplicate is dropped silently, so each item appears at most once, by Equals.
            if (list.Contains(item))
            {
                return;
            }

            for (int i = 0; i < list.Count; i++)
            {
                // The item goes in before the first element for which the comparator returns true,
                // so the comparator must return true when the existing element belongs after the
                // item. If it never returns true, the item is appended.
                bool result = comperator.Invoke(list[i], item);
                if (result)
                {
                    list.Insert(i, item);
                    return;
                }
            }

            list.Add(item);
        }
    }
}
