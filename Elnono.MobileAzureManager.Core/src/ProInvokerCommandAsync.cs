/*
 * Async command wrappers that route each Execute call through the base class's Semaphore, check
 * CanExecute while holding it, log, and await the action through ProInvoker.InvokeSafe. The
 * non-generic and generic forms differ only in that the generic one casts the parameter to T and
 * hands it to the action. All constructors forward their arguments, including
 * maxConcurrentExecution, to the base class unchanged.
 */
using Elnono.AppFactory.Framework.Core;
using System;
using System.Threading.Tasks;

using Elnono.MobileAzureManager.Core;


namespace Elnono.MobileAzureManager.Core
{
    public class ProInvokerCommandAsync : Elnono.AppFactory.Framework.Mvvm.InvokerCommandAsync
    {
        public ProInvokerCommandAsync(Func<Task> action)
            : base(action) { }

        public ProInvokerCommandAsync(Func<Task> action, int maxConcurrentExecution)
            : base(action, maxConcurrentExecution) { }

        public ProInvokerCommandAsync(Func<Task> action, Func<bool> canExecute, int maxConcurrentExecution = int.MaxValue)
            : base(action, canExecute, maxConcurrentExecution) { }




        public override async void Execute(object parameter)
        {
            // Waiting before CanExecute means the check and the action both run inside the same
            // acquired slot; a caller that finds no free slot waits here asynchronously.
            await Semaphore.WaitAsync();
            try
            {
                if (CanExecute(parameter))
                {
                    Dalveno.Logger.LogVerbose("Executing ProInvokerCommandAsync");

                    await ProInvoker.InvokeSafe(this.Action);
                }
            }
            finally
            {
                // Releasing in finally returns the slot whether CanExecute was false, the action
                // completed or an exception was thrown.
                Semaphore.Release();
            }
        }
    }

    public class ProInvokerCommandAsync<T> : Elnono.AppFactory.Framework.Mvvm.InvokerCommandAsync<T>
    {
        public ProInvokerCommandAsync(Func<T, Task> action)
            : base(action) { }

        public ProInvokerCommandAsync(Func<T, Task> action, int maxConcurrentExecution)
            : base(action, maxConcurrentExecution) { }

        public ProInvokerCommandAsync(Func<T, Task> action, Func<T, bool> canExecute, int maxConcurrentExecution = int.MaxValue)
            : base(action, canExecute, maxConcurrentExecution) { }


        public override async void Execute(object parameter)
        {
            // Same ordering as the non-generic Execute: acquire the slot first, then check and
            // run.
            await Semaphore.WaitAsync();
            try
            {
                if (CanExecute(parameter))
                {
                    Dalveno.Logger.LogVerbose("Executing InvokerCommandAsync");

                    // A parameter that is not a T makes this cast throw, and finally still
                    // releases the slot.
                    await ProInvoker.InvokeSafe(this.Action, (T)parameter);
                }
            }
            finally
            {
                Semaphore.Release();
            }
        }
    }
}
