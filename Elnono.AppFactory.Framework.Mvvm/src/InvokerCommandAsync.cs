/*
 * Runs an asynchronous delegate as an ICommand, with an optional predicate that decides whether it
 * runs. Each instance has its own SemaphoreSlim that limits how many executions overlap. Execute
 * waits for a slot, checks CanExecute again, awaits the action through Invoker.InvokeSafe and
 * releases the slot in finally. RaiseCanExecuteChanged tells listeners to query CanExecute again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;

namespace Elnono.AppFactory.Framework.Mvvm
{
    public class InvokerCommandAsync : ICommand
    {
        private readonly Func<bool> _canExecute;

        protected readonly SemaphoreSlim Semaphore;
        protected readonly Func<Task> Action;

        public event EventHandler CanExecuteChanged;

        public InvokerCommandAsync(Func<Task> action)
        {
            Action = action;
            _canExecute = null;

            // With no limit given, there are int.MaxValue slots, so Execute calls in practice
            // never wait on each other.
            Semaphore = new SemaphoreSlim(int.MaxValue, int.MaxValue);
        }

        public InvokerCommandAsync(Func<Task> action, int maxConcurrentExecution)
        {
            Action = action;
            _canExecute = null;

            // A value of 1 makes overlapping calls run one after another; zero or a negative value
            // makes the SemaphoreSlim constructor throw.
            Semaphore = new SemaphoreSlim(maxConcurrentExecution, maxConcurrentExecution);
        }

        public InvokerCommandAsync(Func<Task> action, Func<bool> canExecute, int maxConcurrentExecution = int.MaxValue)
        {
            Action = action;
            _canExecute = canExecute;

            Semaphore = new SemaphoreSlim(maxConcurrentExecution, maxConcurrentExecution);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public virtual async void Execute(object parameter)
        {
            await Semaphore.WaitAsync();

            try
            {
                // The predicate is checked after the slot is taken, so if it turned false while
                // the call was waiting, the action is skipped.
                if (CanExecute(parameter))
                {
                    Dalveno.Logger.LogVerbose("Executing InvokerCommandAsync");

                    await Invoker.InvokeSafe(Action, null);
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
