/*
 * Generic form of the asynchronous command: the object parameter from ICommand is cast to T before
 * it reaches the predicate and the action. Each instance has its own SemaphoreSlim that limits how
 * many executions overlap. Each Execute waits for a slot, checks CanExecute again, awaits the
 * action through Invoker.InvokeSafe, and frees the slot in finally.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;

namespace Elnono.AppFactory.Framework.Mvvm
{
    public class InvokerCommandAsync<T> : ICommand
    {
        private readonly Func<T, bool> _canExecute;

        protected readonly SemaphoreSlim Semaphore;
        protected readonly Func<T, Task> Action;

        public event EventHandler CanExecuteChanged;

        public InvokerCommandAsync(Func<T, Task> action)
        {
            Action = action;
            _canExecute = null;

            Semaphore = new SemaphoreSlim(int.MaxValue, int.MaxValue);
        }

        public InvokerCommandAsync(Func<T, Task> action, int maxConcurrentExecution)
        {
            Action = action;
            _canExecute = null;

            Semaphore = new SemaphoreSlim(maxConcurrentExecution, maxConcurrentExecution);
        }

        public InvokerCommandAsync(Func<T, Task> action, Func<T, bool> canExecute, int maxConcurrentExecution = int.MaxValue)
        {
            Action = action;
            _canExecute = canExecute;

            Semaphore = new SemaphoreSlim(maxConcurrentExecution, maxConcurrentExecution);
        }

        public bool CanExecute(object parameter)
        {
            // The cast runs only when a predicate was supplied. It throws InvalidCastException for
            // an argument of another type, and NullReferenceException for null when T is a
            // non-nullable value type.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public virtual async void Execute(object parameter)
        {
            await Semaphore.WaitAsync();

            try
            {
                if (CanExecute(parameter))
                {
                    Dalveno.Logger.LogVerbose("Executing InvokerCommandAsync");

                    // The parameter is cast a second time because the cast in CanExecute is not
                    // kept; result holds the input argument, not an outcome.
                    T result = (T)parameter;
                    await Invoker.InvokeSafe(Action, result, null);
                }
            }
            finally
            {
                Semaphore.Release();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            var canExecuteChanged = CanExecuteChanged;
            if (canExecuteChanged != null) canExecuteChanged(this, EventArgs.Empty);
        }
    }
}
