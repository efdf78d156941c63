/*
 * Queues a function on the MvvmCross main-thread dispatcher and exposes its outcome as a task that
 * any thread can await. The value overload wraps its result in a completed task and reuses the
 * async path.
 */
using System;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;

namespace Elnono.MobileAzureManager.Core.Droid.Common
{
    /// <summary>
    /// Runs work on the UI thread and hands its result back to the calling thread.
    /// </summary>
    public static class TaskManager
    {
        public static Task<T> WaitForResultFromMainThread<T>(Func<T> function)
        {
            return WaitForResultFromMainThread<T>(() => Task.FromResult(function()));
        }

        public static Task<T> WaitForResultFromMainThread<T>(Func<Task<T>> function)
        {
            var result = new TaskCompletionSource<T>();
            Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(async () =>
            {
                try
                {
                    // An exception, whether thrown directly or by the awaited task, faults the
                    // returned task instead of escaping the async lambda on the UI thread.
                    result.SetResult(await function());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task;
        }
    }
}
