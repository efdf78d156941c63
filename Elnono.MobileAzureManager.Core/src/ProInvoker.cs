/*
 * Gates work behind a pro-version check before running it through the shared Invoker helpers.
 * Every public method first asks the purchase service whether pro features are available. If they
 * are not, it shows a buy dialog and, on consent, starts the store purchase on the main thread and
 * waits for it to finish. The result of that gate decides whether the wrapped delegate runs.
 * InvokeSafe and InvokeSafeAction overloads run it for pro users. The OnRefuse overloads run it
 * only when the user still lacks pro after the prompt.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using static Elnono.AppFactory.Framework.Core.Dalveno;
using Elnono.AppFactory.Framework.Core.Provider;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Elnono.MobileAzureManager.Core.Services;

namespace Elnono.MobileAzureManager.Core
{
    /// <summary>
    /// Extends the main-thread dispatching base only so the static code can reach
    /// InvokeOnMainThread through a single private instance. Each public member is static, with
    /// overloads for zero to three delegate arguments and with or without a message key.
    /// </summary>
    public class ProInvoker : MvxMainThreadDispatchingObject
    {
        /// <summary>
        /// Resolved once from the MvvmCross container during type initialization, so
        /// IExtendedPurchaseService must be registered before any member of this class is first
        /// used. If resolution fails then, the type itself cannot be initialized.
        /// </summary>
        private static readonly IExtendedPurchaseService PurchaseService = Mvx.Resolve<IExtendedPurchaseService>();
        /// <summary>
        /// Exists only so the static purchase flow can call the inherited InvokeOnMainThread.
        /// </summary>
        private static readonly ProInvoker Instance = new ProInvoker();

        /// <summary>
        /// Asks the purchase service afresh on every call, with no caching. A purchase completed
        /// moments earlier is therefore seen by the next check.
        /// </summary>
        private static async Task<bool> IsProVersion()
        {
            return await PurchaseService.CanUseProFeaturesAsync();
        }

        /// <summary>
        /// Returns true only if, after the dialog and any purchase, the service reports pro
        /// features as usable. Declining gives whatever the current check reports. Any exception
        /// along the way is passed to the common handler, and the method returns false instead of
        /// throwing.
        /// </summary>
        private static async Task<bool> ShowPurchasePrompt(ResourceKey customMessageKey = default(ResourceKey))
        {
            Func<Task> action = null;
            var exception = default(Exception);
            // Set from the dialog callback; it stays false if the callback never runs or the user
            // declines.
            var wantsToPurchase = false;

            try
            {
                if (action == null)
                {
                    action = () => MessageDialog.ShowCustomConfirmDialogAsync(MamCustomDialogKeys.BuyProVersion,
                        result =>
                        {
                            wantsToPurchase = result;
                            return Task.FromResult<Task>(null);
                        });
                }
                // Shows the buy-pro confirmation through the generic safe invoker, with no custom
                // error handler. The awaited dialog writes its answer into wantsToPurchase through
                // the closure.
                await Invoker.InvokeSafe(action, null);

                // The store purchase starts only after the user has confirmed in the dialog.
                if (wantsToPurchase)
                {
                    // Starts with zero permits, so WaitAsync below blocks until the dispatched
                    // purchase releases its single permit.
                    var sem = new SemaphoreSlim(0, 1);

                    // The purchase request is dispatched to the UI thread. Because
                    // InvokeOnMainThread takes the async lambda without awaiting it, the semaphore
                    // is the only thing that makes this method wait for the purchase to finish.
                    Instance.InvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await PurchaseService.RequestProductPurchaseAsync(MamProductKeys.ProVersion);
                        }
                        catch (Exception ex)
                        {
                            // A purchase failure cannot propagate out of the dispatched lambda, so
                            // it is stored in the shared local and rethrown after the wait.
                            exception = ex;
                        }
                        finally
                        {
                            // Released in finally so the waiting caller resumes whether the
                            // purchase succeeded or threw; without it the await below would never
                            // complete.
                            sem.Release();
                        }
                    });
                    // Resumes once the purchase attempt has ended, so the exception check and pro
                    // re-check below see its outcome.
                    await sem.WaitAsync();
                }

                // Rethrowing inside the try sends a purchase failure to the same catch and handler
                // as dialog or service failures.
                if (exception != null)
                    throw exception;

                // The final answer comes from re-querying the service rather than from the dialog
                // result. A user who agreed to buy but whose purchase did not complete still gets
                // false here.
                return await IsProVersion();
            }
            catch (Exception ex)
            {
                // Any failure from the dialog, the purchase or the pro check lands here.
                exception = ex;
            }

            // Reached only when the try block threw, because every successful path returns at the
            // re-check above.
            await ExceptionHandler.HandleCommonExceptionsAsync(exception);
            return false;
        }

        /// <summary>
        /// Returns true for pro users without any prompt. Otherwise it returns the outcome of the
        /// purchase prompt.
        /// </summary>
        public static async Task<bool> PromptPurchaseOnDefaultVersion()
        {
            return await IsProVersion() || await ShowPurchasePrompt();
        }

        /// <summary>
        /// Same gate as the parameterless overload, with the message key handed on to
        /// ShowPurchasePrompt.
        /// </summary>
        public static async Task<bool> PromptPurchaseOnDefaultVersion(ResourceKey customMessageKey)
        {
            return await IsProVersion() || await ShowPurchasePrompt(customMessageKey);
        }

        /// <summary>
        /// Short-circuit order matters: the purchase prompt is shown only to non-pro users, and the
        /// action is invoked only when the gate yields true. If the gate fails, the method returns
        /// false and the action never runs. Otherwise it returns what Invoker.InvokeSafe returns.
        /// </summary>
        public static async Task<bool> InvokeSafe(Func<Task> action, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            // A pro user skips the prompt, and the action runs directly through
            // Invoker.InvokeSafe.
            return (await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafe(action, customErrorHandlingAction);
        }

        /// <summary>
        /// Same gate as the parameterless form; p1 is passed through to Invoker unchanged.
        /// </summary>
        public static async Task<bool> InvokeSafe<T>(Func<T, Task> action, T p1, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafe(action, p1, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafe<T1, T2>(Func<T1, T2, Task> action, T1 p1, T2 p2, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafe(action, p1, p2, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafe<T1, T2, T3>(Func<T1, T2, T3, Task> action, T1 p1, T2 p2, T3 p3, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafe(action, p1, p2, p3, customErrorHandlingAction);
        }

        /// <summary>
        /// Synchronous-delegate counterpart of InvokeSafe, forwarding to Invoker.InvokeSafeAction
        /// after the same pro gate.
        /// </summary>
        public static async Task<bool> InvokeSafeAction(Action action, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafeAction(action, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeAction<T1>(Action<T1> action, T1 p1, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafeAction(action, p1, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeAction<T1, T2>(Action<T1, T2> action, T1 p1, T2 p2, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafeAction(action, p1, p2, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeAction<T1, T2, T3>(Action<T1, T2, T3> action, T1 p1, T2 p2, T3 p3, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafeAction(action, p1, p2, p3, customErrorHandlingAction);
        }

        /// <summary>
        /// Overloads taking a ResourceKey mirror those above and differ only in handing the key to
        /// ShowPurchasePrompt.
        /// </summary>
        public static async Task<bool> InvokeSafe(ResourceKey customMessageKey, Func<Task> action, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafe(action, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafe<T>(ResourceKey customMessageKey, Func<T, Task> action, T p1, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafe(action, p1, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafe<T1, T2>(ResourceKey customMessageKey, Func<T1, T2, Task> action, T1 p1, T2 p2, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafe(action, p1, p2, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafe<T1, T2, T3>(ResourceKey customMessageKey, Func<T1, T2, T3, Task> action, T1 p1, T2 p2, T3 p3, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafe(action, p1, p2, p3, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeAction(ResourceKey customMessageKey, Action action, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafeAction(action, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeAction<T1>(ResourceKey customMessageKey, Action<T1> action, T1 p1, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafeAction(action, p1, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeAction<T1, T2>(ResourceKey customMessageKey, Action<T1, T2> action, T1 p1, T2 p2, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafeAction(action, p1, p2, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeAction<T1, T2, T3>(ResourceKey customMessageKey, Action<T1, T2, T3> action, T1 p1, T2 p2, T3 p3, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return (await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafeAction(action, p1, p2, p3, customErrorHandlingAction);
        }

        /// <summary>
        /// Inverse gate: the action runs only when the user is not pro and did not end up pro after
        /// the prompt. Traced: a pro user gives true, negated to false, so the action is skipped
        /// and the result is false. A non-pro user who declines gives false, negated to true, so
        /// the action runs. A non-pro user whose purchase completes gives true, so the action is
        /// skipped.
        /// </summary>
        public static async Task<bool> InvokeSafeOnRefuse(Func<Task> action, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            // The negation applies to the whole gate, so the prompt still appears for non-pro
            // users before the refusal action can run.
            return !(await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafe(action, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeOnRefuse<T>(Func<T, Task> action, T p1, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafe(action, p1, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeOnRefuse<T1, T2>(Func<T1, T2, Task> action, T1 p1, T2 p2, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafe(action, p1, p2, customErrorHandlingAction);
        }

        /// <summary>
        /// Same inverse gate, with three arguments forwarded to Invoker.InvokeSafe.
        /// </summary>
        public static async Task<bool> InvokeSafeOnRefuse<T1, T2, T3>(Func<T1, T2, T3, Task> action, T1 p1, T2 p2, T3 p3, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafe(action, p1, p2, p3, customErrorHandlingAction);
        }

        /// <summary>
        /// Action-delegate form of the refusal path. A prompt that fails with an exception returns
        /// false from ShowPurchasePrompt, which is negated to true, so this action also runs after
        /// an error.
        /// </summary>
        public static async Task<bool> InvokeSafeActionOnRefuse(Action action, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafeAction(action, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeActionOnRefuse<T1>(Action<T1> action, T1 p1, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafeAction(action, p1, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeActionOnRefuse<T1, T2>(Action<T1, T2> action, T1 p1, T2 p2, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafeAction(action, p1, p2, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeActionOnRefuse<T1, T2, T3>(Action<T1, T2, T3> action, T1 p1, T2 p2, T3 p3, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt()) && await Invoker.InvokeSafeAction(action, p1, p2, p3, customErrorHandlingAction);
        }

        /// <summary>
        /// Key-taking refusal overloads behave like those above, passing customMessageKey only to
        /// ShowPurchasePrompt.
        /// </summary>
        public static async Task<bool> InvokeSafeOnRefuse(ResourceKey customMessageKey, Func<Task> action, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafe(action, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeOnRefuse<T>(ResourceKey customMessageKey, Func<T, Task> action, T p1, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafe(action, p1, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeOnRefuse<T1, T2>(ResourceKey customMessageKey, Func<T1, T2, Task> action, T1 p1, T2 p2, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafe(action, p1, p2, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeOnRefuse<T1, T2, T3>(ResourceKey customMessageKey, Func<T1, T2, T3, Task> action, T1 p1, T2 p2, T3 p3, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafe(action, p1, p2, p3, customErrorHandlingAction);
        }

        /// <summary>
        /// Runs the synchronous action only for users who remain without pro features after the
        /// keyed prompt.
        /// </summary>
        public static async Task<bool> InvokeSafeActionOnRefuse(ResourceKey customMessageKey, Action action, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafeAction(action, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeActionOnRefuse<T1>(ResourceKey customMessageKey, Action<T1> action, T1 p1, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafeAction(action, p1, customErrorHandlingAction);
        }

        public static async Task<bool> InvokeSafeActionOnRefuse<T1, T2>(ResourceKey customMessageKey, Action<T1, T2> action, T1 p1, T2 p2, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafeAction(action, p1, p2, customErrorHandlingAction);
        }

        /// <summary>
        /// Last overload: at most three arguments are supported, so a delegate needing more has to
        /// wrap its arguments before calling in.
        /// </summary>
        public static async Task<bool> InvokeSafeActionOnRefuse<T1, T2, T3>(ResourceKey customMessageKey, Action<T1, T2, T3> action, T1 p1, T2 p2, T3 p3, Func<Exception, Task<bool>> customErrorHandlingAction = null)
        {
            return !(await IsProVersion() || await ShowPurchasePrompt(customMessageKey)) && await Invoker.InvokeSafeAction(action, p1, p2, p3, customErrorHandlingAction);
        }
    }
}
