/*
 * Command wrappers that, when executed, check CanExecute with the given parameter, log a verbose
 * message and pass the stored action to ProInvoker instead of calling it directly. The generic
 * form casts the parameter to T first.
 */
using Elnono.AppFactory.Framework.Core;
using Elnono.MobileAzureManager.Core;
using System;

namespace Elnono.MobileAzureManager.Core
{
    public class ProInvokerCommand : Elnono.AppFactory.Framework.Mvvm.InvokerCommand
    {
        public ProInvokerCommand(Action action, Func<bool> canExecute = null)
            : base(action, canExecute) { }

        public override async void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                Dalveno.Logger.LogVerbose("Executing InvokerCommand");

                await ProInvoker.InvokeSafeAction(this.Action);
            }
        }
    }

    public class ProInvokerCommand<T> : Elnono.AppFactory.Framework.Mvvm.InvokerCommand<T>
    {
        public ProInvokerCommand(Action<T> action, Func<T, bool> canExecute = null)
            : base(action, canExecute) { }

        public override async void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                Dalveno.Logger.LogVerbose("Executing InvokerCommand");

                // The cast runs before ProInvoker is reached, so a parameter that is not a T
                // throws here and the action never starts.
                await ProInvoker.InvokeSafeAction<T>(this.Action, (T)parameter);
            }
        }
    }
}
