/*
 * Holds wrapped items and answers three questions for the queue: which item is due next, whether a
 * request is already held, and how to remove a finished item.
 */
using System;
using System.Linq;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Services;
using Elnono.MobileAzureManager.Core.Utils;

namespace Elnono.MobileAzureManager.Core.AzureApi
{
    internal class RequestQueueList : CacheList<RequestQueueItemWrapper>
    {
        /// <summary>
        /// Sorts by due time and takes the first unpeeked item whose time has passed. At 10:00:10,
        /// items due at 10:00:05 and 10:00:02 yield the 10:00:02 one. It returns false while every
        /// item is peeked or not yet due.
        /// </summary>
        public bool TryPeekNext(out RequestQueueItemWrapper nextItem)
        {
            if (!IsEmpty)
            {
                // Takes the one-slot semaphore itself, and SemaphoreSlim is not reentrant, so
                // callers must not already hold it.
                using (SemaphoreSlimReleaser.Create(Semaphore))
                {
                    // Gets the next item with the oldest NextExecutionTime
                    var nextIteam = (this.OrderBy(i => i.NextExecutionTime)
                        .FirstOrDefault(i => !i.IsPeeked && i.NextExecutionTime < DateTime.Now));

                    if (nextIteam != null)
                    {
                        nextIteam.IsPeeked = true;
                        nextItem = nextIteam;
                        return true;
                    }
                }
            }

            nextItem = null;
            return false;
        }

        public bool IsEmpty { get { return Count == 0; } }

        /// <summary>
        /// Takes the semaphore itself, so callers must not already hold it.
        /// </summary>
        public void Pop(RequestQueueItemWrapper itemToPop)
        {
            using (SemaphoreSlimReleaser.Create(Semaphore))
            {
                Remove(itemToPop);
            }
        }

        /// <summary>
        /// Compares requests with Equals and takes no lock; RequestQueue.Queue calls it while
        /// already holding the semaphore.
        /// </summary>
        public bool IsAlreadyQueued(RequestQueueItem item)
        {
            return this.Any(riw => riw.Item.Request.Equals(item.Request));
        }
    }
}
