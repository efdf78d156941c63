/*
 * Adds a visibility flag for binding to the framework's synchronous command that takes a typed
 * parameter. The parameter reaches the action and the can-execute check, but not the visibility
 * predicate. RaiseHasChanged refreshes can-execute and visibility together. Notifications are
 * queued to the main thread via the dispatcher resolved from the Mvx container.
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
    public class MamCommand<T> : InvokerCommand<T>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Func<bool> _isVisible;
        public bool IsVisible { get { return _isVisible(); } }

        public MamCommand(Action<T> action, Func<T, bool> canExecute = null, Func<bool> isVisible = null)
            : base(action, canExecute)
        {
            // Without a visibility predicate the command is treated as visible on every read.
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
            // The dispatcher is resolved on every call, so the Mvx container must hold one before
            // the constructor's first notification.
            var dispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();
            dispatcher.RequestMainThreadAction(() =>
            {
                // The handler is read when the queued action runs, not when the notification is
                // requested.
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            });
        }
    }
}
