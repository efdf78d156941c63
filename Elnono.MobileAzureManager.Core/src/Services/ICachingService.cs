/*
 * Async contract for a cache of object values keyed by string, with invalidation of one key or
 * all. Blocked update callbacks take a leading object argument that Unblocked callbacks lack. The
 * one-, two- and three-parameter overloads forward extra arguments to the callback, so callers
 * need not capture them in a closure. RegisterUpdateTrigger takes a callback of a key and two
 * objects that returns an object.
 */
using System;
using System.Threading.Tasks;

namespace Elnono.MobileAzureManager.Core.Services
{
    public interface ICachingService
    {
        Task InvalidateAsync();
        Task InvalidateAsync(string cacheKey);
        Task UpdateValueAsync(string cacheKey, object value);
        /// <summary>
        /// maxAge defaults to default(TimeSpan), which is TimeSpan.Zero.
        /// </summary>
        Task<object> GetValueAsync(string cacheKey, TimeSpan maxAge = default(TimeSpan));
        Task<object> UpdateValueBlockedAsync(string cacheKey, Func<object, Task<object>> callback);
        Task<object> UpdateValueBlockedAsync<TP1>(string cacheKey, Func<object, TP1, Task<object>> callback, TP1 callbackParam1);
        Task<object> UpdateValueBlockedAsync<TP1, TP2>(string cacheKey, Func<object, TP1, TP2, Task<object>> callback, TP1 callbackParam1, TP2 callbackParam2);
        Task<object> UpdateValueBlockedAsync<TP1, TP2, TP3>(string cacheKey, Func<object, TP1, TP2, TP3, Task<object>> callback, TP1 callbackParam1, TP2 callbackParam2, TP3 callbackParam3);
        Task<object> UpdateValueUnblockedAsync(string cacheKey, Func<Task<object>> callback);
        Task<object> UpdateValueUnblockedAsync<TP1>(string cacheKey, Func<TP1, Task<object>> callback, TP1 callbackParam1);
        Task<object> UpdateValueUnblockedAsync<TP1, TP2>(string cacheKey, Func<TP1, TP2, Task<object>> callback, TP1 callbackParam1, TP2 callbackParam2);
        Task<object> UpdateValueUnblockedAsync<TP1, TP2, TP3>(string cacheKey, Func<TP1, TP2, TP3, Task<object>> callback, TP1 callbackParam1, TP2 callbackParam2, TP3 callbackParam3);
        void RegisterUpdateTrigger(Func<string, object, object, Task<object>> trigger);
    }
}
