/*
 * Wraps asynchronous and synchronous actions, with up to three bound arguments for InvokeSafe and
 * InvokeSafeAction and four for InvokeRepeatOnException, so that callers get a success flag or a
 * retry loop instead of writing their own try/catch. Each argument-taking overload captures its
 * arguments in a lambda and forwards to the parameterless Func<Task> form of its family. As a
 * result, the error routing lives in one InvokeSafe and the retry logic in one
 * InvokeRepeatOnException. No state is kept between calls.
 */
using System;
using System.Threading.Tasks;

namespace Elnono.AppFactory.Framework.Core
{
    // Runs actions so that an exception goes to the custom handler (true = handled) and otherwise
    // to Dalveno.ExceptionHandler; the result tells whether the action succeeded.
    public static class Invoker
    {
        public static async Task<bool> InvokeSafe(Func<Task> action, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            try
            {
                // Awaiting inside the try catches both exceptions thrown synchronously by action()
                // and faults of the returned task.
                await action();
                return true;
            }
            catch (Exception ex)
            {
                // The custom handler runs only when one is given, and the common handler runs only
                // when it is missing or returns false. An exception thrown by either handler is
                // not caught here and faults the returned task.
                if (customErrorHandlingAction == null || !await customErrorHandlingAction(ex))
                    await Dalveno.ExceptionHandler.HandleCommonExceptionsAsync(ex);
                // False is returned even when a handler dealt with the error, so the result means
                // only that the action failed.
                return false;
            }
        }

        public static Task<bool> InvokeSafe<T>(Func<T, Task> action, T p1, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            // The arguments are captured now, but action runs only inside the core InvokeSafe's
            // try, so its exceptions are routed like any other.
            return InvokeSafe(() => action(p1), customErrorHandlingAction);
        }

        public static Task<bool> InvokeSafe<T1, T2>(Func<T1, T2, Task> action, T1 p1, T2 p2, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return InvokeSafe(() => action(p1, p2), customErrorHandlingAction);
        }

        public static Task<bool> InvokeSafe<T1, T2, T3>(Func<T1, T2, T3, Task> action, T1 p1, T2 p2, T3 p3, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return InvokeSafe(() => action(p1, p2, p3), customErrorHandlingAction);
        }

        public static Task<bool> InvokeSafeAction(Action action, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            // The synchronous action runs when the core InvokeSafe calls this lambda, which is
            // inside its try, so its exceptions are caught there too.
            return InvokeSafe(() =>
            {
                action();
                return Task.CompletedTask;
            }, customErrorHandlingAction);
        }

        public static Task<bool> InvokeSafeAction<T1>(Action<T1> action, T1 p1, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return InvokeSafeAction(() => action(p1), customErrorHandlingAction);
        }

        public static Task<bool> InvokeSafeAction<T1, T2>(Action<T1, T2> action, T1 p1, T2 p2, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return InvokeSafeAction(() => action(p1, p2), customErrorHandlingAction);
        }

        public static Task<bool> InvokeSafeAction<T1, T2, T3>(Action<T1, T2, T3> action, T1 p1, T2 p2, T3 p3, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return InvokeSafeAction(() => action(p1, p2, p3), customErrorHandlingAction);
        }

        // Tries the action up to 'retries' times in all, pausing between tries while the callback
        // accepts the exception; any other exception, or the one of the last try, is rethrown.
        public static async Task InvokeRepeatOnException(Func<Task> action, int retries, TimeSpan pauseTime, Func<Exception, bool> evaluationCallback)
        {
            // Example: with retries = 3 and a callback that always returns true, tries 1 and 2
            // pause and loop, and the exception of try 3 propagates. With retries of 1 or less,
            // the callback is never called and the first exception propagates.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    await action();
                    return;
                }
                catch (Exception ex) when (attempt < retries && evaluationCallback(ex))
                {
                    await Task.Delay(pauseTime);
                }
            }
        }

        public static Task InvokeRepeatOnException<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Task> action, T1 p1, T2 p2, T3 p3, T4 p4, int retries, TimeSpan pauseTime, Func<Exception, bool> evaluationCallback)
        {
            return InvokeRepeatOnException(() => action(p1, p2, p3, p4), retries, pauseTime, evaluationCallback);
        }
    }
}
