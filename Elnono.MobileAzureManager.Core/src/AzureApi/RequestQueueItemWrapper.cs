/*
 * Adds scheduling state to a queued item: the time it next becomes due, and whether the loop
 * currently holds it.
 */
using System;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Utils;

namespace Elnono.MobileAzureManager.Core.AzureApi
{
    internal class RequestQueueItemWrapper
    {
        public RequestQueueItem Item { get; private set; }
        public DateTime NextExecutionTime { get; private set; }
        /// <summary>
        /// Set by TryPeekNext and cleared by the loop after a failed run.
        /// </summary>
        public bool IsPeeked { get; set; }

        public RequestQueueItemWrapper(RequestQueueItem itemToWrap)
        {
            Item = itemToWrap;
            UpdateNextExecutionTime();
        }

        private void UpdateNextExecutionTime()
        {
            NextExecutionTime = DateTime.Now.Add(Item.UpdateInterval);
        }

        /// <summary>
        /// Moves the due time forward first, then awaits UpdateMethod and passes its response to
        /// ResponseCallback. Exceptions from either are not caught here.
        /// </summary>
        public async Task<bool> Execute()
        {
            UpdateNextExecutionTime();
            var result = await Item.UpdateMethod(Item.Request);
            var wasExceptionFree = Item.ResponseCallback(result);
            return wasExceptionFree;
        }
    }
}
