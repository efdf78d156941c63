/*
 * Wraps the framework's parameterised async command with a visibility flag for binding. The
 * can-execute check receives the command parameter, but the visibility predicate takes none, so
 * visibility cannot depend on the argument. The concurrency limit is forwarded to the base
 * unchanged. RaiseHasChanged refreshes both states, and notifications are queued onto the main
 * thread through the Mvx-resolved dispatcher.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Annotations;
using Elnono.AppFactory.Framework.Core.Annotations;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    public class MamCommandAsync<T> : InvokerCommandAsync<T>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Func<bool> _isVisible;
        public bool IsVisible { get { return _isVisible(); } }


        public MamCommandAsync(Func<T, Task> action, Func<T, bool> canExecute, Func<bool> isVisible = null, int maxConcurrentExecution = int.MaxValue)
            : base(action, canExecute, maxConcurrentExecution)
        {
            // A null visibility predicate becomes one that always returns true, so the flag is
            // true on every read.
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
            // This needs an IMvxMainThreadDispatcher in the Mvx container even during
            // construction, since the constructor raises a notification.
            var dispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();
            dispatcher.RequestMainThreadAction(() =>
            {
                // Capturing the handler when the queued action runs means listeners attached after
                // the request but before dispatch still receive the event.
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            });
        }
    }
}
