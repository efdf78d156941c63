using System;
using System.Collections.Generic;

namespace Elnono.MobileAzureManager.Core.Utils
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Calls the callback for each item in the list.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="list">List.</param>
        /// <param name="callback">Callback function.</param>
        public static void ForEach<T>(this IEnumerable<T> list, Action<T> callback)
        {
            // A null list is a silent no-op, so callers can pass an unset collection without
            // checking it first.
            if (list == null)
            {
                return;
            }

            foreach (var current in list)
            {
                // A null callback throws only when there is at least one item; an exception from
                // the callback stops the loop.
                callback(current);
            }
        }
    }
}
