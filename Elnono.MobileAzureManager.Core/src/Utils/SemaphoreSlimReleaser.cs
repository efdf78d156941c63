/*
 * Acquires a semaphore when created and releases it when disposed, so a using block holds the
 * semaphore for exactly its body.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Elnono.MobileAzureManager.Core.AzureApi;

namespace Elnono.MobileAzureManager.Core.Utils
{
    public class SemaphoreSlimReleaser : IDisposable
    {
        private SemaphoreSlim _semaphoreToRelease;
        
        private SemaphoreSlimReleaser(SemaphoreSlim semaphoreToRelease)
        {           
            _semaphoreToRelease = semaphoreToRelease;
        }

        public static async Task<SemaphoreSlimReleaser> CreateAsync(SemaphoreSlim semaphoreToRelease)
        {
            await semaphoreToRelease.WaitAsync();
            return new SemaphoreSlimReleaser(semaphoreToRelease);
        }

        /// <summary>
        /// Blocks the thread until the semaphore is free; CreateAsync waits without blocking a
        /// thread.
        /// </summary>
        public static SemaphoreSlimReleaser Create(SemaphoreSlim semaphoreToRelease)
        {
            semaphoreToRelease.Wait();
            return new SemaphoreSlimReleaser(semaphoreToRelease);
        }

        /// <summary>
        /// Clears the field after releasing, so a second Dispose releases nothing and cannot free
        /// more than the one acquired slot.
        /// </summary>
        public void Dispose()
        {
            if (_semaphoreToRelease == null)
                return;

            _semaphoreToRelease.Release();
            _semaphoreToRelease = null;
        }
    }
}
