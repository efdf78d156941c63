using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;

namespace Elnono.AppFactory.Framework.Mvvm
{
	/// <summary>
	/// Base view model.
	/// </summary>
	public abstract class BaseViewModel : MvxViewModel
	{
		#region fields

		/// <summary>
		/// The title.
		/// </summary>
		private string _title;

		/// <summary>
		/// The status.
		/// </summary>
		private ViewModelStatus _status;

		/// <summary>
		/// The bundles.
		/// </summary>
		private readonly IMvxBundle[] _bundles;

		/// <summary>
		/// Event of view model start.
		/// </summary>
		public event EventHandler ViewModelIsStarted;
		#endregion

		#region properties

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>
		/// The title.
		/// </value>
		public virtual string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		/// <summary>
		/// Gets or sets the view model status.
		/// </summary>
		/// <value>
		/// The view model status.
		/// </value>
		public virtual ViewModelStatus Status
		{
			get
			{
				return _status;
			}
			set
			{
				// Setting the same status again does nothing, so OnStatusChanged only sees real
				// transitions.
				if (_status == value)
					return;

				ViewModelStatus oldStatus = _status;
				_status = value;
				// Subclasses are told about the change before bound views get PropertyChanged.
				OnStatusChanged(oldStatus, _status);
				RaisePropertyChanged(() => Status);
			}
		}

		/// <summary>
		/// Gets the close command.
		/// </summary>
		/// <value>
		/// The close command.
		/// </value>
		public virtual ICommand CloseCommand { get; private set; }

		#endregion

		#region ctors

		/// <summary>
		/// Initializes a new instance of the <see cref="Elnono.AppFactory.Framework.Mvvm.BaseViewModel"/> class.
		/// </summary>
		protected BaseViewModel()
		{
			// Slot 0 holds the navigation parameters from InitFromBundle and slot 1 the saved
			// state from ReloadFromBundle; Start reads both and then clears them.
			_bundles = new IMvxBundle[2];

			CloseCommand = new InvokerCommandAsync(CloseAsync);
		}

		/// <summary>
		/// Init view model.
		/// </summary>
		/// <param name='parameters'>
		/// Parameters.
		/// </param>
		protected override void InitFromBundle(IMvxBundle parameters)
		{
			Dalveno.Logger.LogVerbose("BaseViewModel: InitFromBundle");
			_bundles[0] = parameters;
			InitializeTitle(parameters);
			// The screen shows full-screen loading from initialization until Start has finished
			// every async step.
			Status = ViewModelStatus.FullScreenLoading;
		}

		/// <summary>
		/// Initializes the title.
		/// </summary>
		/// <param name="parameters">Parameters.</param>
		protected virtual void InitializeTitle(IMvxBundle parameters)
		{
		}

		/// <summary>
		/// Do async actions to init view model.
		/// </summary>
		/// <returns>Task.</returns>
		/// <param name="parameters">Parameters.</param>
		protected virtual Task InitializeAsync(IMvxBundle parameters)
		{
			return Task.FromResult((object)null);
		}

		/// <summary>
		/// Reloads from bundle.
		/// </summary>
		/// <param name="state">State of view model.</param>
		protected override void ReloadFromBundle(IMvxBundle state)
		{
			Dalveno.Logger.LogVerbose("BaseViewModel: ReloadFromBundle");
			_bundles[1] = state;
		}

		/// <summary>
		/// Restores view model state.
		/// </summary>
		/// <returns>Task.</returns>
		/// <param name="state">State.</param>
		protected virtual Task RestoreStateAsync(IMvxBundle state)
		{
			Dalveno.Logger.LogVerbose("BaseViewModel: RestoreAsync");
			return Task.FromResult((object)null);
		}

		/// <summary>
		/// Saves state to bundle.
		/// </summary>
		/// <param name="state">State.</param>
		protected override void SaveStateToBundle(IMvxBundle state)
		{
			Dalveno.Logger.LogVerbose("BaseViewModel: SaveStateToBundle");
			// SaveStateToBundle is synchronous, so it blocks until SaveStateAsync finishes and the
			// bundle is filled before the override returns.
			Task.WaitAll(Task.Run(() => Invoker.InvokeSafe(SaveStateAsync, state)));
		}

		/// <summary>
		/// Saves view model state.
		/// </summary>
		/// <returns>Task.</returns>
		/// <param name="state">State.</param>
		protected virtual Task SaveStateAsync(IMvxBundle state)
		{
			return Task.FromResult((object)null);
		}

		/// <summary>
		/// Start view model.
		/// </summary>
		public override async void Start()
		{
			Dalveno.Logger.LogVerbose("BaseViewModel: Start");
			// Each step goes through Invoker.InvokeSafe, so a subclass hook that fails does not
			// stop the later steps, and Status still returns to None.
			await Invoker.InvokeSafe(InitializeAsync, _bundles[0]);

			// Restore runs only when ReloadFromBundle stored a state, and always after
			// InitializeAsync, so restored values overwrite the defaults set up at startup.
			if (_bundles[1] != null)
				await Invoker.InvokeSafe(RestoreStateAsync, _bundles[1]);

			await Invoker.InvokeSafe(BaseStartAsync);

			Status = ViewModelStatus.None;
			// Clearing both slots drops the bundle references once startup is done, so a later
			// Start does not pick up the old parameters or state.
			Array.Clear(_bundles, 0, _bundles.Length);
		}

		/// <summary>
		/// Bases the start.
		/// </summary>
		/// <returns>The start.</returns>
		private async Task BaseStartAsync()
		{
			await StartAsync();

			if (ViewModelIsStarted != null)
				Task.Run(() => ViewModelIsStarted(this, new EventArgs())).ConfigureAwait(false);
		}

		/// <summary>
		/// Start async view model to ready work.
		/// </summary>
		/// <returns>Task.</returns>
		protected virtual Task StartAsync()
		{
			return Task.FromResult((object)null);
		}

		/// <summary>
		/// Closes async view model.
		/// </summary>
		/// <returns>Task.</returns>
		protected virtual async Task CloseAsync()
		{
			// Loading is shown before the close request, and this class never resets it to None
			// afterwards.
			Status = ViewModelStatus.FullScreenLoading;
			await Task.Run(() => Close(this));
		}

		/// <summary>
		/// Shows the async view model.
		/// </summary>
		/// <returns>Task.</returns>
		/// <param name="parameter">Parameter.</param>
		/// <typeparam name="TViewModel">The 1st type parameter.</typeparam>
		protected virtual async Task ShowViewModelAsync<TViewModel>(object parameter = null) where TViewModel : IMvxViewModel
		{
			// Loading stays on after navigation because this class never sets it back to None once
			// the other screen opens.
			Status = ViewModelStatus.FullScreenLoading;
			await Task.Run(() => ShowViewModel<TViewModel>(parameter));
		}
		#endregion

		#region events

		/// <summary>
		/// Raises the view model status changed event.
		/// </summary>
		/// <param name="oldStatus">Old status.</param>
		/// <param name="newStatus">New status.</param>
		protected virtual void OnStatusChanged(ViewModelStatus oldStatus, ViewModelStatus newStatus)
		{
		}
		#endregion
	}
}
