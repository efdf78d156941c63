/*
 * Adds a bindable visibility flag to the framework's parameterless invoker command. The flag is
 * recomputed from a predicate on every read. RaiseHasChanged refreshes both the can-execute state
 * and the flag. Change notifications are queued onto the main thread through the MvvmCross
 * dispatcher taken from the Mvx container.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Annotations;
using Elnono.AppFactory.Framework.Core.Annotations;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    public class MamCommand : InvokerCommand, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Func<bool> _isVisible;
        public bool IsVisible { get { return _isVisible() ; } }

        public MamCommand(Action action, Func<bool> canExecute = null, Func<bool> isVisible = null)
            : base(action, canExecute)
        {
            // With no predicate the command reports itself as visible on every read.
            _isVisible = isVisible ?? (() => true);
            OnPropertyChanged("IsVisible");
        }


        public void RaiseHasChanged()
        {
            RaiseCanExecuteChanged();
            OnPropertyChanged("IsVisible");
        }

        /// <summary>
        /// notifies the UI that the visible property has changed, forces a call to the getter
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The dispatcher is resolved on every notification, the constructor's included, so the
            // container must already hold one when the command is created.
            var dispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();
            dispatcher.RequestMainThreadAction(() =>
            {
                // The handler is read inside the queued action, so subscribers added before that
                // action runs are still notified.
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            });
        }
    }
}
