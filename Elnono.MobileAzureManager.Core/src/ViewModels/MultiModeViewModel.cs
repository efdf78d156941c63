/*
 * A simpler mode-switching base for view models built on MamViewModel. Its switch command takes a
 * TMode directly, the subclass decides which switches are allowed, and only the current mode is
 * stored. ModeChangedEventArgs carries the new and old mode to ModeChanged subscribers.
 */
using System;
using System.Linq.Expressions;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Services;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    public abstract class MultiModeViewModel<TMode> : MamViewModel
        where TMode : struct
    {
        #region Events

        public event EventHandler<ModeChangedEventArgs<TMode>> ModeChanged;

        #endregion

        #region Commands

        public InvokerCommand<TMode> SwitchModeCommand { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// The setter is public and raises nothing; only SwitchMode notifies bindings and fires
        /// ModeChanged.
        /// </summary>
        public TMode CurrentMode { get; set; }

        public bool IsInDefaultMode
        {
            get { return Equals(CurrentMode, default(TMode)); }
        }

        /// <summary>
        /// SelectionMode is true in any mode other than the default (zero-valued) one.
        /// </summary>
        public bool SelectionMode
        {
            get { return !IsInDefaultMode; }
        }

        #endregion

        protected MultiModeViewModel(IDataService dataService, IExtendedPurchaseService purchaseService, IMvxMessenger messenger) : base(dataService, purchaseService, messenger)
        {
            SwitchModeCommand = new InvokerCommand<TMode>(SwitchMode, CanExecuteSwitchModeCommand);
        }

        protected abstract bool CanExecuteSwitchModeCommand(TMode requestedMode);

        protected virtual void SwitchMode(TMode newMode)
        {
            // A request for the mode already in use returns early, with no notifications.
            if (Equals(newMode, CurrentMode))
                return;

            // The old value is captured before the assignment so the event can report both modes.
            var oldMode = CurrentMode;
            CurrentMode = newMode;

            // Notifications go out for the two derived flags after CurrentMode has been assigned,
            // so bindings read the new values.
            RaisePropertyChanged(() => IsInDefaultMode);
            RaisePropertyChanged(() => SelectionMode);

            OnModeChanged(CurrentMode, oldMode);
        }

        protected void OnModeChanged(TMode newMode, TMode oldMode)
        {
            // The event is raised only when there are subscribers.
            if (ModeChanged != null)
                ModeChanged(this, new ModeChangedEventArgs<TMode>(newMode, oldMode));
        }
    }

    public class ModeChangedEventArgs<TMode> : EventArgs
    {
        public TMode NewMode { get; set; }
        public TMode OldMode { get; set; }

        public ModeChangedEventArgs(TMode newMode, TMode oldMode)
        {
            NewMode = newMode;
            OldMode = oldMode;
        }
    }
}
