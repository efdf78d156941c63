/*
 * A list with a one-slot semaphore for callers to hold around access; the list's own operations do
 * not take it.
 */
using System.Collections.Generic;
using System.Threading;

namespace Elnono.MobileAzureManager.Core.Services
{
    public class CacheList<T> : List<T>
    {
        public SemaphoreSlim Semaphore { get; private set; }

        public CacheList()
        {
            Semaphore = new SemaphoreSlim(1);
        }
    }
}
