/*
 * Drives a view model through a set of modes of a value type, keeping the current and the previous
 * mode. The string-based switch command parses its argument into a mode, asks the subclass whether
 * the switch is allowed, then calls SwitchMode. SwitchMode updates both modes, re-raises command
 * and property notifications and fires ModeChanged. The cancel command goes back to whichever mode
 * came before the current one.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Services;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    public abstract class MamMultiModeViewModel<TMode> : MamBaseViewModel
        where TMode : struct
    {
        #region Events

        public event EventHandler<ModeChangedEventArgs<TMode>> ModeChanged;

        #endregion

        #region Commands

        public InvokerCommand<string> SwitchModeCommand { get; private set; }

        public MamCommand CancelCommand { get; protected set; }

        #endregion


        #region Properties

        public TMode PreviousMode { get; protected set; }

        public TMode CurrentMode { get; protected set; }

        public bool IsInDefaultMode
        {
            // The default mode is default(TMode), the zero value, so for an enum it is the member
            // numbered 0.
            get { return Equals(CurrentMode, default(TMode)); }
        }

        public bool IsPageLoading
        {
            get { return Status == ViewModelStatus.Busy; }
        }

        #endregion


        protected MamMultiModeViewModel(IWebAppsManager webAppsManager) : base(webAppsManager)
        {
            // Both the can-execute check and the execution parse the string parameter with
            // FromString before using it as a mode.
            SwitchModeCommand = new InvokerCommand<string>(SwitchModeByString, CanExecuteSwitchModeByStringCommand);

            // Cancel swaps the two modes. For example, going from Default to Edit leaves
            // Previous=Default and Current=Edit, and Cancel then gives Previous=Edit and
            // Current=Default.
            CancelCommand = new MamCommand(() => SwitchMode(PreviousMode));
        }

        protected abstract bool CanExecuteSwitchModeCommand(TMode requestedMode);

        private bool CanExecuteSwitchModeByStringCommand(string arg)
        {
            var requestedMode = FromString(arg);

            return CanExecuteSwitchModeCommand(requestedMode);
        }

        private void SwitchModeByString(string newModeString)
        {
            var newMode = FromString(newModeString);

            SwitchMode(newMode);
        }

        /// <summary>
        /// Parsing ignores case, so "edit" matches an Edit member, and Enum.TryParse also accepts
        /// numeric strings. A value that fails to parse is logged and throws, so a bad parameter
        /// throws from the can-execute check as well as from execution.
        /// </summary>
        private TMode FromString(string modeString)
        {
            TMode newMode;

            if (Enum.TryParse(modeString, true, out newMode))
                return newMode;

            Dalveno.Logger.LogWarning("Cannot convert value '{0}' to enum of type '{1}'", modeString, typeof (TMode).Name);
            throw new ArgumentOutOfRangeException("modeString");
        }


        protected virtual void SwitchMode(TMode newMode)
        {
            // Asking for the mode already in use does nothing: PreviousMode is kept and no
            // notification or event fires.
            if (newMode.Equals(CurrentMode))
                return;

            // Both modes are assigned before any notification, so commands and handlers read the
            // new state.
            PreviousMode = CurrentMode;
            CurrentMode = newMode;

            CancelCommand.RaiseHasChanged();
            RaiseCommandsHaveChanged();

            RaisePropertyChanged(() => CurrentMode);
            RaisePropertyChanged(() => IsInDefaultMode);

            RaiseModePropertiesHaveChanged();
            OnModeChanged(CurrentMode, PreviousMode);
        }

        public virtual void RaiseModePropertiesHaveChanged()
        {
        }

        protected virtual void OnModeChanged(TMode newMode, TMode oldMode)
        {
            if (ModeChanged != null)
                ModeChanged(this, new ModeChangedEventArgs<TMode>(newMode, oldMode));
        }

        /// <summary>
        /// With no arguments the array is empty and the result is false.
        /// </summary>
        protected bool IsInMode(params TMode[] modes)
        {
            return modes.Contains(CurrentMode);
        }

        /// <summary>
        /// Status drives IsPageLoading, so command availability is checked again on every status
        /// change.
        /// </summary>
        protected override void OnStatusChanged(ViewModelStatus oldStatus, ViewModelStatus newStatus)
        {
            RaiseCommandsHaveChanged();
        }
    }
}
