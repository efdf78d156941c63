/*
 * Keeps an in-memory cache of objects by string key and serialises access to each key. A
 * dictionary lock guards only the lookup and creation of entries in GetCacheEntry; each entry has
 * its own lock that guards its value and timestamp. Blocked updates run the caller's callback
 * while holding the entry lock. Unblocked updates run the callback outside it and let concurrent
 * callers share one pending fetch. An optional registered trigger can rewrite each newly fetched
 * value before it is stored.
 */
namespace Elnono.MobileAzureManager.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Elnono.AppFactory.Framework.Core;
    using Elnono.AppFactory.Framework.Core.Diagnostics;

    public class CachingService : ICachingService
    {
        /// <summary>
        /// Count of 1, so it acts as an async mutex over the dictionary only; it is released before
        /// any entry lock is taken.
        /// </summary>
        private readonly SemaphoreSlim _entriesSemaphore = new SemaphoreSlim(1);

        private readonly Dictionary<string, CacheEntry> _entries = new Dictionary<string, CacheEntry>();

        /// <summary>
        /// Receives the key, the stored value and the new value, and returns what is actually
        /// stored; there is at most one, and a later registration replaces it.
        /// </summary>
        private Func<string, object, object, Task<object>> _updateTrigger;

        /// <summary>
        /// A zero maxAge (the default) means no age limit. For example, with a 5-minute limit, a
        /// value stored 3 minutes ago is returned and one stored 6 minutes ago gives null. A
        /// missing value and a stored null both give null. Even a read creates an empty entry for
        /// an unknown key.
        /// </summary>
        public async Task<object> GetValueAsync(string cacheKey, TimeSpan maxAge = default(TimeSpan))
        {
            var entry = await this.GetCacheEntry(cacheKey).ConfigureAwait(false);

            await entry.Semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                if (entry.Value != null)
                {
                    var age = DateTime.Now.Subtract(entry.Date);
                    if (age < maxAge || maxAge == default(TimeSpan))
                    {
                        Dalveno.Logger.LogVerbose("Returning cached data for {0}", cacheKey.ToPrivateData());
                        return entry.Value;
                    }
                }

                return null;
            }
            finally
            {
                entry.Semaphore.Release();
            }
        } 

        /// <summary>
        /// Overwrites the value and resets its timestamp. It waits behind any blocked update on the
        /// same key, so the last writer wins.
        /// </summary>
        public async Task UpdateValueAsync(string cacheKey, object value)
        {
            var entry = await this.GetCacheEntry(cacheKey).ConfigureAwait(false);
            await entry.Semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                entry.Value = value;
                entry.Date = DateTime.Now;
            }
            finally
            {
                entry.Semaphore.Release();
            }
        } 

        public async Task InvalidateAsync()
        {
            // Collected in the first loop below, then each one is acquired and released in the
            // second loop.
            var semaphoresToRelease = new List<SemaphoreSlim>();

            await this._entriesSemaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // The entries are collected and the dictionary cleared under the dictionary lock.
                foreach (var entryKeyPair in this._entries)
                {
                    semaphoresToRelease.Add(entryKeyPair.Value.Semaphore);
                }

                this._entries.Clear();
            }
            finally
            {
                this._entriesSemaphore.Release();
            }

            // Taking each entry lock in turn, outside the dictionary lock, waits for in-flight
            // reads and updates to finish.
            foreach (var semaphore in semaphoresToRelease.Where(semaphoreSlim => semaphoreSlim != null))
            {
                await semaphore.WaitAsync().ConfigureAwait(false);
                semaphore.Release();
            }
        } 

        /// <summary>
        /// Drops only the dictionary reference. A caller already holding the entry can still finish
        /// writing to it, but that value is unreachable afterwards.
        /// </summary>
        public async Task InvalidateAsync(string cacheKey)
        {
            await this._entriesSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                this._entries.Remove(cacheKey);
            }
            finally
            {
                this._entriesSemaphore.Release();
            }
        }

        /// <summary>
        /// The callback runs under the entry lock, so concurrent callers for one key run one after
        /// another and each sees the previous caller's result. A callback that calls a locking
        /// method for the same key waits forever, because SemaphoreSlim is not reentrant. If the
        /// callback or trigger throws, the stored value is left unchanged.
        /// </summary>
        public async Task<object> UpdateValueBlockedAsync(string cacheKey, Func<object, Task<object>> callback)
        {
            var entry = await this.GetCacheEntry(cacheKey).ConfigureAwait(false);

            await entry.Semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                var param = await callback(entry.Value).ConfigureAwait(false);

                if (this._updateTrigger != null)
                {
                    param = await this._updateTrigger(cacheKey, entry.Value, param).ConfigureAwait(false);
                }

                entry.Value = param;
                entry.Date = DateTime.Now;

                return entry.Value;
            }
            finally
            {
                entry.Semaphore.Release();
            }
        } 

        /// <summary>
        /// The lambda captures the extra arguments so the single-callback overload does the
        /// locking; the two overloads below work the same way.
        /// </summary>
        public async Task<object> UpdateValueBlockedAsync<TP1>(string cacheKey, Func<object, TP1, Task<object>> callback, TP1 arg1)
        {
            return await this.UpdateValueBlockedAsync(cacheKey, (o) => callback(o, arg1)).ConfigureAwait(false);
        }

        public async Task<object> UpdateValueBlockedAsync<TP1, TP2>(string cacheKey, Func<object, TP1, TP2, Task<object>> callback, TP1 arg1, TP2 arg2)
        {
            return await this.UpdateValueBlockedAsync(cacheKey, (o) => callback(o, arg1, arg2)).ConfigureAwait(false);
        }

        public async Task<object> UpdateValueBlockedAsync<TP1, TP2, TP3>(string cacheKey, Func<object, TP1, TP2, TP3, Task<object>> callback, TP1 arg1, TP2 arg2, TP3 arg3)
        {
            return await this.UpdateValueBlockedAsync(cacheKey, (o) => callback(o, arg1, arg2, arg3)).ConfigureAwait(false);
        }

        /// <summary>
        /// The first caller creates a completion source and starts the callback on the thread pool.
        /// Callers arriving while it is pending take that source's task instead, so the callback
        /// runs once for all of them. The entry lock is held only while deciding this, not during
        /// the fetch.
        /// </summary>
        public async Task<object> UpdateValueUnblockedAsync(string cacheKey, Func<Task<object>> callback)
        {
            var entry = await this.GetCacheEntry(cacheKey).ConfigureAwait(false);

            await entry.Semaphore.WaitAsync().ConfigureAwait(false);

            Task<object> task;
            try
            {
                if (entry.DataFactoryTaskCompletionSource != null)
                {
                    task = entry.DataFactoryTaskCompletionSource.Task;
                }
                else
                {
                    var tcs = new TaskCompletionSource<object>();
                    entry.DataFactoryTaskCompletionSource = tcs;
                    // The lambda's own WaitAsync on the entry lock cannot succeed until the outer
                    // finally releases it, so the store never overlaps the decision above.
                    task = Task.Run(async () =>
                        {
                            try
                            {
                                var value = await callback().ConfigureAwait(false);

                                await entry.Semaphore.WaitAsync().ConfigureAwait(false);

                                try
                                {
                                    if (this._updateTrigger != null)
                                    {
                                        value = await this._updateTrigger(cacheKey, entry.Value, value).ConfigureAwait(false);
                                    }

                                    entry.Value = value;
                                    entry.Date = DateTime.Now;
                                    // Clearing the source under the lock means the next unblocked
                                    // call starts a new fetch instead of reusing this completed
                                    // one.
                                    entry.DataFactoryTaskCompletionSource = null;
                                }
                                finally
                                {
                                    entry.Semaphore.Release();
                                }

                                // The source is completed after the lock is released, so waiting
                                // callers resume without contending for the lock.
                                tcs.SetResult(value);

                                return value;
                            }
                            catch (Exception exception)
                            {
                                // Clearing the source lets a later call retry. SetException hands
                                // the failure to the waiting callers, and the rethrow makes the
                                // first caller's own task fail as well.
                                entry.DataFactoryTaskCompletionSource = null;

                                tcs.SetException(exception);

                                throw;
                            }
                        });
                }
            }
            finally
            {
                entry.Semaphore.Release();
            }

            // The first caller awaits the Task.Run task, and later callers await the completion
            // source's task; both end with the same value or exception.
            return await task.ConfigureAwait(false);
        } 

        public async Task<object> UpdateValueUnblockedAsync<TP1>(string cacheKey, Func<TP1, Task<object>> callback, TP1 arg1)
        {
            return await this.UpdateValueUnblockedAsync(cacheKey, () => callback(arg1)).ConfigureAwait(false);
        }

        public async Task<object> UpdateValueUnblockedAsync<TP1, TP2>(string cacheKey, Func<TP1, TP2, Task<object>> callback, TP1 arg1, TP2 arg2)
        {
            return await this.UpdateValueUnblockedAsync(cacheKey, () => callback(arg1, arg2)).ConfigureAwait(false);
        }

        public async Task<object> UpdateValueUnblockedAsync<TP1, TP2, TP3>(
            string cacheKey, Func<TP1, TP2, TP3, Task<object>> callback, TP1 arg1, TP2 arg2, TP3 arg3)
        {
            return await this.UpdateValueUnblockedAsync(cacheKey, () => callback(arg1, arg2, arg3)).ConfigureAwait(false);
        }  

        /// <summary>
        /// Passing null removes the trigger, since both update paths check for null before calling
        /// it.
        /// </summary>
        public void RegisterUpdateTrigger(Func<string, object, object, Task<object>> trigger)
        {
            this._updateTrigger = trigger;
        } 

        /// <summary>
        /// Gets or adds the entry under the dictionary lock. Callers then lock the returned entry
        /// separately, so the two locks are never held at once by these methods.
        /// </summary>
        private async Task<CacheEntry> GetCacheEntry(string key)
        {
            await this._entriesSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                CacheEntry entry;
                if (!this._entries.TryGetValue(key, out entry))
                {
                    entry = new CacheEntry();
                    this._entries.Add(key, entry);
                }

                return entry;
            }
            finally
            {
                this._entriesSemaphore.Release();
            }
        }

        /// <summary>
        /// DataFactoryTaskCompletionSource is non-null only while an unblocked fetch for this key
        /// is pending. Date is local time from DateTime.Now and is compared against maxAge in
        /// GetValueAsync.
        /// </summary>
        private class CacheEntry
        {
            private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

            public SemaphoreSlim Semaphore
            {
                get
                {
                    return _semaphore;
                }
            }

            public object Value { get; set; }

            public DateTime Date { get; set; }

            public TaskCompletionSource<object> DataFactoryTaskCompletionSource { get; set; }
        }
    }
}
