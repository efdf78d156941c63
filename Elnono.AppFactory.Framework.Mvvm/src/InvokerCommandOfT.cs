/*
 * Same command shape as the parameterless version, but the object parameter is cast to T before it
 * reaches the predicate and the action, so a parameter of another type throws
 * InvalidCastException.
 */
using System;
using System.Windows.Input;
using Elnono.AppFactory.Framework.Core;

namespace Elnono.AppFactory.Framework.Mvvm
{
    public class InvokerCommand<T> : ICommand
    {
        protected readonly Action<T> Action;

        private readonly Func<T, bool> _canExecute;

        public InvokerCommand(Action<T> action, Func<T, bool> canExecute = null)
        {
            Action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // The cast runs only when a predicate exists; with a value-type T, a null parameter
            // makes it throw.
            return _canExecute == null || _canExecute.Invoke((T) parameter);
        }

        public virtual async void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                Dalveno.Logger.LogVerbose("Executing MamInvokerCommand");
                // The parameter is cast again here, so without a predicate a mismatched parameter
                // fails at this point instead.
                await Invoker.InvokeSafeAction(Action, (T) parameter, null);
            }
        }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler CanExecuteChanged;
    }
}
