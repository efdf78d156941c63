/*
 * Adds a bindable visibility flag to the framework's task-returning invoker command. It mirrors
 * the parameterless synchronous command, but here the can-execute predicate must be supplied and a
 * concurrency limit is forwarded to the base class. RaiseHasChanged refreshes can-execute and
 * visibility together. Notifications are marshalled to the main thread by the Mvx-resolved
 * dispatcher.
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
    public class MamCommandAsync : InvokerCommandAsync, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Func<bool> _isVisible;
        public bool IsVisible { get { return _isVisible(); } }

        /// <summary>
        /// maxConcurrentExecution defaults to int.MaxValue and is passed to the base class
        /// unchanged.
        /// </summary>
        public MamCommandAsync(Func<Task> action, Func<bool> canExecute, Func<bool> isVisible = null, int maxConcurrentExecution = int.MaxValue)
            : base(action, canExecute, maxConcurrentExecution)
        {
            // A null predicate falls back to one that always returns true.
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
            // Resolving the dispatcher here means the Mvx container must be set up before the
            // first notification, which the constructor already sends.
            var dispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();
            dispatcher.RequestMainThreadAction(() =>
            {
                // Reading the event field inside the queued lambda picks up whatever handlers
                // exist when the main thread runs it.
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            });
        }

    }
}
