/*
 * Adapts a parameterless delegate to ICommand: with no predicate the command is always enabled,
 * and Execute rechecks the predicate before logging and running the action through
 * Invoker.InvokeSafeAction. Bound controls learn of predicate changes only when
 * RaiseCanExecuteChanged is called.
 */
using System;
using System.Windows.Input;
using Elnono.AppFactory.Framework.Core;

namespace Elnono.AppFactory.Framework.Mvvm
{
    public class InvokerCommand : ICommand
    {
        protected readonly Action Action;

        private readonly Func<bool> _canExecute;

        public InvokerCommand(Action action, Func<bool> canExecute = null)
        {
            Action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute.Invoke();
        }

        public virtual async void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                Dalveno.Logger.LogVerbose("Executing InvokerCommand");
                await Invoker.InvokeSafeAction(Action, null);
            }
        }

        public void RaiseCanExecuteChanged()
        {
            // Copying to a local first stops a concurrent unsubscribe from nulling the delegate
            // between the check and the call.
            var handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler CanExecuteChanged;
    }
}
