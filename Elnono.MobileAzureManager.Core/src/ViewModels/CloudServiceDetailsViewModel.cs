/*
 * Shows one cloud-service deployment and its virtual machines. It extends the virtual-machine list
 * view model with deployment-level start, stop and delete commands and a second polling loop.
 * InitializeAsync takes the subscription id, cloud service name and private id from the current
 * Deployment or from navigation parameters, runs UpdateAsync, then starts periodic updates. The
 * loop polls every 20 seconds but reloads the deployment only while it is Starting or Suspending.
 * Each action sets Status to busy and back to idle, and refreshes command availability through
 * CommandsCanExecuteChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.PresentationHints;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
	public class CloudServiceDetailsViewModel : VirtualMachinesViewModel
	{
		/// <summary>
		/// Shared by StartPeriodicUpdate, StopPeriodicUpdate and the polling loop. The loop reads
		/// this field, not a captured token, at each cancellation check.
		/// </summary>
		private CancellationTokenSource _deploymentUpdateCancelationTokenSource;
		private Task _periodicDeploymentUpdateTask;
		private Deployment _deployment;
		private string _subscriptionId;
		private string _cloudServiceName;
		private string _privateId;

		public CloudServiceDetailsViewModel (IDataService dataService, IExtendedPurchaseService purchaseService, IMvxMessenger messenger, IAzurePriceService azurePriceService)
			: base (dataService, purchaseService, messenger, azurePriceService)
		{
			StartDeploymentCommand = new InvokerCommandAsync(StartDeploymentAsync, CanStartDeployment);
			StopDeploymentCommand = new InvokerCommandAsync(StopDeploymentAsync, CanStopDeployment);
			UpdateCommand = new InvokerCommandAsync(UpdateAsync, () => Status == ViewModelStatus.IsIdle);
			// Created here so that StopPeriodicUpdate can cancel it even before
			// StartPeriodicUpdate has run.
			_deploymentUpdateCancelationTokenSource = new CancellationTokenSource();
			// Delete first asks for confirmation; the actual deletion runs from the dialog
			// callback.
			DeleteDeploymentCommand = new ProInvokerCommandAsync(ConfirmDeleteDeploymentAsync, CanDeleteDeployment);
			// Enabled when either direction is possible. The two checks need different statuses,
			// so at most one of them can be true at a time.
			ToggleDeploymentStartStopCommand = new InvokerCommandAsync(ToggleDeploymentStartStopAsync, () => this.CanStartDeployment() || this.CanStopDeployment());
		}

		#region Commands

		public InvokerCommandAsync ToggleDeploymentStartStopCommand { get; private set; }

		public ProInvokerCommandAsync DeleteDeploymentCommand { get; private set; }

		/// <summary>
		/// Stopping requires a Running, unlocked deployment and a view model that is not busy. A
		/// null Deployment disables the command.
		/// </summary>
		private bool CanStopDeployment ()
		{
			return this.Status != ViewModelStatus.IsBusy
			&& this.Deployment != null
			&& !Deployment.Locked
			&& this.Deployment.Status == DeploymentStatus.Running;
		}

		/// <summary>
		/// Same as CanStopDeployment, except the deployment must be Suspended instead of Running.
		/// </summary>
		private bool CanStartDeployment ()
		{
			return this.Status != ViewModelStatus.IsBusy
			&& this.Deployment != null
					&& !Deployment.Locked
					&& this.Deployment.Status == DeploymentStatus.Suspended;
		}

		public InvokerCommandAsync UpdateCommand { get; private set; }

		public InvokerCommandAsync StartDeploymentCommand { get; private set; }

		public InvokerCommandAsync StopDeploymentCommand { get; private set; }

		/// <summary>
		/// Does nothing when neither start nor stop is currently allowed.
		/// </summary>
		private async Task ToggleDeploymentStartStopAsync ()
		{
			if (this.CanStartDeployment ())
				await this.StartDeploymentAsync ();
			else if (this.CanStopDeployment ())
				await this.StopDeploymentAsync ();
		}

		#endregion

		#region Navigation

		/// <summary>
		/// Builds the "Show" query with the three escaped ids; InitializeAsync reads and unescapes
		/// the same keys. Reading this property needs a non-null Deployment.
		/// </summary>
		public string GetNavigationParameter
		{
			get
			{
				return string.Format("Show?type=CloudService&subscriptionId={0}&cloudServiceName={1}&privateId={2}",
					Escape(this.Deployment.SubscriptionId),
					Escape(this.Deployment.CloudServiceName),
					Escape(this.Deployment.PrivatId));
			}
		}

		#endregion

		#region Properties

		public Deployment Deployment
		{
			get { return _deployment; }
			// Raises PropertyChanged on every assignment, even when the same object is assigned
			// again.
			set
			{
				this._deployment = value;
				this.RaisePropertyChanged (() => this.Deployment);
			}
		}

		#endregion

		#region External Methods

		/// <summary>
		/// Compares the number of machines to delete with the total across all groups. Example:
		/// with 3 machines, deleting all 3 gives false, so the combined "hidden" message is shown
		/// and the page closes. Deleting 2 gives true, so the list is refreshed and polling
		/// restarts.
		/// </summary>
		protected override async void DeleteVirtualMachinesAsync (bool keepHarddisks, IList<VirtualMachine> toDelete)
		{
			await Invoker.InvokeSafe (async () =>
			{
				if (this.Groups == null)
					return;

				this.Status = ViewModelStatus.IsBusy;
				// Starts as true so that, if something throws before the count comparison, the
				// finally block still refreshes the list and restarts polling.
				bool refreshedDuringBusyTimeFrame = true;
				try
				{
					this.StopPeriodicUpdate ();
					refreshedDuringBusyTimeFrame = (toDelete.Count != this.Groups.Sum(g => g.Count));
					await this.DataService.DeleteVirtualMachineAsync (keepHarddisks, toDelete.ToArray ());
					var message = toDelete.Count > 1 ? CoreStrings.UserMessage_DeleteVMSuccess_Message_Plural : CoreStrings.UserMessage_DeleteVMSuccess_Message_Singular;
					if (refreshedDuringBusyTimeFrame)
						await Dalveno.MessageDialog.ShowAsync (message);
					else
					{
						var message2 = CoreStrings.UserMessage_CloudServiceHiddenNow_Message;
						await Dalveno.MessageDialog.ShowAsync (string.Format ("{0}{1}{2}", message, Environment.NewLine, message2));
						// Cloud service deleted, close page
						Close (this);
					}
				}
				finally
				{
					this.SelectionMode = false;
					this.Status = ViewModelStatus.IsIdle;
					if (refreshedDuringBusyTimeFrame)
					{
						// The refresh is queued on the main thread and is not awaited before
						// polling restarts.
						this.InvokeOnMainThread (async () => await this.RefreshItemsAsync ());
						this.StartPeriodicUpdate ();
					}
				}
			}, this.CustomDeleteVirtualMachineErrorHandling);
		}

		#endregion

		#region Deployment Actions

		/// <summary>
		/// Reloads the deployment first because UpdateAllItemsAsync needs Deployment and returns
		/// null without it. Prices are only summed once Groups exist.
		/// </summary>
		private async Task UpdateAsync ()
		{
			Dalveno.Logger.LogInformation ("{0}.UpdateAsync", this.GetType ().Name);
			this.Status = ViewModelStatus.IsBusy;
			this.CommandsCanExecuteChanged ();
			try
			{
				await UpdateDeploymentAsync ();
				await this.RefreshItemsAsync (false);
				if (this.Groups != null)
					this.Deployment.Price = GetDeploymentPrice();
			}
			finally
			{
				this.Status = ViewModelStatus.IsIdle;
				this.CommandsCanExecuteChanged ();
			}
		}

		private async Task UpdateDeploymentAsync ()
		{
			// Uses the three ids stored by InitializeAsync, so InitializeAsync must run before
			// this.
			var deployment = await this.DataService.GetDeploymentAsync (this._subscriptionId, this._cloudServiceName, this._privateId, true);
			this.Deployment = deployment;
		}

		/// <summary>
		/// Only the machine list is refreshed afterwards. The deployment itself is re-polled by the
		/// loop only while its status is pending.
		/// </summary>
		private async Task StopDeploymentAsync ()
		{
			Dalveno.Logger.LogInformation ("{0}.StopDeploymentAsync", this.GetType ().Name);
			this.Status = ViewModelStatus.IsBusy;
			this.CommandsCanExecuteChanged();
			try
			{
				await this.DataService.StopAsync (this.Deployment);
				await this.RefreshItemsAsync (false);
			}
			finally
			{
				this.Status = ViewModelStatus.IsIdle;
				this.CommandsCanExecuteChanged();
			}
		}

		private async Task StartDeploymentAsync ()
		{
			Dalveno.Logger.LogInformation ("{0}.StartDeploymentAsync", this.GetType().Name);
			this.Status = ViewModelStatus.IsBusy;
			this.CommandsCanExecuteChanged();
			try
			{
				await this.DataService.StartAsync (this.Deployment);
				await this.RefreshItemsAsync (false);
			}
			finally
			{
				this.Status = ViewModelStatus.IsIdle;
				this.CommandsCanExecuteChanged();
			}
		}

		/// <summary>
		/// async void, so DialogResult cannot await it. Failures go through InvokeSafe to
		/// CustomDeleteDeploymentErrorHandling.
		/// </summary>
		async void DeleteDeploymentAsync ()
		{
			await Invoker.InvokeSafe (this.DeleteCloudServiceDecount, CustomDeleteDeploymentErrorHandling);
		}

		/// <summary>
		/// Returns true only for a ConflictingResults communication failure, after showing the
		/// failure message and refreshing. Any other exception returns false and is not handled
		/// here.
		/// </summary>
		private async Task<bool> CustomDeleteDeploymentErrorHandling (Exception exception)
		{
			var communicationException = exception as CommunicationException;
			if (communicationException != null && communicationException.Failure == CommunicationFailure.ConflictingResults)
			{
				await Dalveno.MessageDialog.ShowAsync (CoreStrings.UserMessage_DeleteCloudServiceFailure_Title, CoreStrings.UserMessage_DeleteCloudServiceFailure_Message_Singular);
				await this.RefreshItemsAsync (false);
				return true;
			}
			else
				return false;
		}

		async Task ConfirmDeleteDeploymentAsync ()
		{
			await Dalveno.MessageDialog.ShowConfirmDialogAsync (CoreStrings.UserMessage_DeleteCloudServiceConfirmation_Title, CoreStrings.UserMessage_DeleteCloudServiceConfirmation_Message_Singular,
				CoreStrings.Global_Ok, CoreStrings.Global_Cancel, DialogResult);
		}

		/// <summary>
		/// Unlike start and stop, this ignores Locked and accepts both Running and Suspended.
		/// </summary>
		private bool CanDeleteDeployment ()
		{
			return this.Status != ViewModelStatus.IsBusy
			  && this.Deployment != null
			  && (this.Deployment.Status == DeploymentStatus.Suspended
					|| this.Deployment.Status == DeploymentStatus.Running);
		}

		async Task DialogResult (bool delete)
		{
			if(delete)
				this.DeleteDeploymentAsync ();
		}

		/// <summary>
		/// Polling stops before the delete so the loop does not query a service being removed. On
		/// failure polling restarts and the exception is rethrown for the error handler. Status
		/// returns to idle in both cases.
		/// </summary>
		private async Task DeleteCloudServiceDecount()
		{
			this.Status = ViewModelStatus.IsBusy;
			try
			{
				try
				{
					this.StopPeriodicUpdate ();
					await this.DataService.DeleteCloudServicesAsync (new Deployment[] { this.Deployment });
					await Dalveno.MessageDialog.ShowAsync (CoreStrings.UserMessage_DeleteCloudServiceSuccess_Message_Singular);
					// Cloud service deleted, close page
					Close (this);
				}
				catch
				{
					this.StartPeriodicUpdate ();
					throw;
				}
			}
			finally
			{
				this.Status = ViewModelStatus.IsIdle;
			}
		}

		#endregion

		#region Grouping

		/// <summary>
		/// Overridden with no body, so no grouping setup runs for this view.
		/// </summary>
		protected override void InitializeGroupedBy ()
		{
		}

		/// <summary>
		/// Each group gets a selection handler. Only groups of the MamGroup type get a price, and
		/// it counts Started machines only. Example: two started machines at 0.1 and one stopped
		/// machine give a group price of 0.2.
		/// </summary>
		protected override SelectableGroupCollection<string, VirtualMachine> GroupBySelectedProperty (SelectableGroupCollection<string, VirtualMachine> result)
		{
			foreach (var group in result)
			{
				group.SelectedItemChanged += this.OnSelectedItemChanged;

				var grp = group as MamGroup<string, VirtualMachine>;
				if (grp != null)
					grp.Price = group.Where (virtualMachine => virtualMachine.PowerStatus == PowerStatus.Started).Sum (virtualMachine => GetPrice (virtualMachine));
			}

			return result;
		}

		#endregion

		#region Base Methods Overrides

		/// <summary>
		/// Re-evaluates the base commands and all five deployment commands. It also raises change
		/// notifications for the start and stop command properties.
		/// </summary>
		protected override void CommandsCanExecuteChanged ()
		{
			base.CommandsCanExecuteChanged ();
			this.UpdateCommand.RaiseCanExecuteChanged ();
			this.StopDeploymentCommand.RaiseCanExecuteChanged ();
			this.StartDeploymentCommand.RaiseCanExecuteChanged ();
			this.DeleteDeploymentCommand.RaiseCanExecuteChanged ();
			this.ToggleDeploymentStartStopCommand.RaiseCanExecuteChanged ();
			this.RaisePropertyChanged (() => StartDeploymentCommand);
			this.RaisePropertyChanged (() => StopDeploymentCommand);
		}

		/// <summary>
		/// Takes the ids from the navigation parameters when no Deployment is set, otherwise from
		/// the Deployment. Any missing key throws ArgumentException.
		/// </summary>
		protected override async Task InitializeAsync (IMvxBundle parameters)
		{
			// tileNavigation is true in case this ViewModel is started by opening a Live Tile on Windows Phone 8
			// In that case, the ViewModel never has been initialized, therefore the Loaded method never was called and the dataService object might be empty
			// We have to manually restore the Filters to show data
			if (this.Deployment == null)
			{
				if (parameters == null)
					throw new ArgumentException ("parameters is null!");

				string temp;
				if (!parameters.Data.TryGetValue ("subscriptionId", out temp))
					throw new ArgumentException ("subscriptionId is null or empty");
				this._subscriptionId = Unescape (temp);

				if (!parameters.Data.TryGetValue ("cloudServiceName", out temp))
					throw new ArgumentException ("cloudServiceName is null or empty");
				this._cloudServiceName = Unescape (temp);

				if (!parameters.Data.TryGetValue ("privateId", out temp))
					throw new ArgumentException ("privateId is null or empty");
				this._privateId = Unescape (temp);

			}
			else
			{
				this._subscriptionId = this.Deployment.SubscriptionId;
				this._cloudServiceName = this.Deployment.CloudServiceName;
				this._privateId = this.Deployment.PrivatId;
			}

			// If returning home after tile navigation fails, the error is kept and passed to
			// HandleInitializeException, so loading continues. Without the tileNavigation key, the
			// error is rethrown instead.
			Exception tileNavigationException = null;
			try
			{
				if (parameters != null && parameters.Data.ContainsKey ("tileNavigation"))
					await ProInvoker.InvokeSafeActionOnRefuse (() =>
					 {
						 // hack - workaround for mvvmcross issue
						 parameters.Data.Remove ("tileNavigation");
						 this.ChangePresentation (new NavigateHomePresentationHint ());
					 });
			}
			catch (Exception mainViewModelException)
			{
				Dalveno.Logger.LogError (mainViewModelException, "Error while restoring tile navigation.");
				if (parameters != null && parameters.Data.ContainsKey ("tileNavigation"))
					tileNavigationException = mainViewModelException;
				else
					throw;
			}

			if (parameters != null)
			{
				// Removing the key stops this bundle from triggering the home navigation again.
				parameters.Data.Remove ("tileNavigation");

				if (tileNavigationException != null)
					this.HandleInitializeException (tileNavigationException);
			}

			// The deployment and machines are loaded before polling begins, so the loop starts
			// with a known status.
			await this.UpdateAsync ();
			this.StartPeriodicUpdate ();
		}

		/// <summary>
		/// async void, so callers return before the new loop starts. If an earlier loop is still
		/// running, it is cancelled and awaited first, so two loops never poll side by side.
		/// </summary>
		protected override async void StartPeriodicUpdate ()
		{
			base.StartPeriodicUpdate ();
			Dalveno.Logger.LogVerbose ("CloudServiceDetailsViewModel: StartPeriodicUpdate - Method start!");
			if (_periodicDeploymentUpdateTask != null && !_periodicDeploymentUpdateTask.IsCompleted && _deploymentUpdateCancelationTokenSource != null)
			{
				//stopping here prevents the already started background update from getting started another time | not stopping here would result from multi tab scenario one stops update one resumes
				_deploymentUpdateCancelationTokenSource.Cancel ();
				Dalveno.Logger.LogVerbose ("CloudServiceDetailsViewModel: UpdateItemsAsync - StartPeriodicUpdate Waiting for running update task to stop...");
				await this._periodicDeploymentUpdateTask;
			}

			// A cancelled source cannot be reset, so a fresh one is created for the new loop.
			if (_deploymentUpdateCancelationTokenSource == null || _deploymentUpdateCancelationTokenSource.Token.IsCancellationRequested)
				_deploymentUpdateCancelationTokenSource = new CancellationTokenSource ();

			this._periodicDeploymentUpdateTask = Task.Run (async () => await this.DeploymentBackgroundUpdaterAsync (), _deploymentUpdateCancelationTokenSource.Token);
			Dalveno.Logger.LogVerbose ("CloudServiceDetailsViewModel: StartPeriodicUpdate - Periodic update task started!");
		}

		protected override void StopPeriodicUpdate ()
		{
			base.StopPeriodicUpdate ();
			Dalveno.Logger.LogVerbose ("CloudServiceDetailsViewModel: StopPeriodicUpdate!");
			// Only requests cancellation and does not wait. The loop exits at its next check or
			// when its delay is cancelled.
			_deploymentUpdateCancelationTokenSource.Cancel ();
		}

		/// <summary>
		/// Recomputes the displayed deployment price after each background refresh of the base
		/// list.
		/// </summary>
		protected override void OnAfterBackgroundUpdate (CancellationTokenSource cancellationTokenSource)
		{
			if (this.Deployment != null && this.Groups != null)
			{
				// update price value displayed on screen
				this.Deployment.Price = this.GetDeploymentPrice ();
			}
		}

		/// <summary>
		/// Cancellation is checked after every await, so a stop request takes effect mid-iteration.
		/// When the status is not pending, the iteration just waits 20 seconds. A cancelled delay
		/// throws TaskCanceledException, which is swallowed, and the loop condition then ends the
		/// loop.
		/// </summary>
		private async Task DeploymentBackgroundUpdaterAsync ()
		{
			while (!_deploymentUpdateCancelationTokenSource.IsCancellationRequested)
			{
				if (this.Deployment != null && CloudServiceDetailsViewModel.IsPendingState (this.Deployment))
				{
					if (_deploymentUpdateCancelationTokenSource.IsCancellationRequested)
						break;
					// Missing ids end the background task with this exception.
					if (this._subscriptionId == null || this._cloudServiceName == null || this._privateId == null)
						throw new ArgumentException (string.Format ("Deployment data missing! SubscriptionId: {0}  CloudServiceName: {1}  PrivateID: {2}", this._subscriptionId, this._cloudServiceName, this._privateId));

					var deployment = await this.DataService.GetDeploymentAsync (this._subscriptionId, this._cloudServiceName, this._privateId, true);
					if (_deploymentUpdateCancelationTokenSource.IsCancellationRequested)
						break;
					// Fields are copied into the existing object rather than replacing it, so
					// bindings keep the same instance and its Price is left untouched.
					if (this.Deployment == null)
						this.Deployment = deployment;
					else
					{
						this.Deployment.Status = deployment.Status;
						this.Deployment.Locked = deployment.Locked;
						this.Deployment.Slot = deployment.Slot;
						this.Deployment.Url = deployment.Url;
						this.Deployment.Location = deployment.Location;
						this.Deployment.Instances = deployment.Instances;
					}
					if (_deploymentUpdateCancelationTokenSource.IsCancellationRequested)
						break;

					await this.RefreshItemsAsync (false);
					if (_deploymentUpdateCancelationTokenSource.IsCancellationRequested)
						break;
					if (this.Groups != null)
						this.Deployment.Price = this.GetDeploymentPrice ();
					if (_deploymentUpdateCancelationTokenSource.IsCancellationRequested)
						break;
					this.CommandsCanExecuteChanged ();
				}
				try
				{
					await Task.Delay (TimeSpan.FromSeconds (20), _deploymentUpdateCancelationTokenSource.Token);
				}
				catch (TaskCanceledException)
				{
					// Ignore, thrown when task is canceled
				}
			}
		}

        /// <summary>
        /// Sums the Price of every machine in every group, stopped ones included, unlike the group
        /// price. Needs Groups to be non-null.
        /// </summary>
        private double GetDeploymentPrice ()
        {
            return this.Groups.SelectMany (group => group).Sum (virtualMachine => virtualMachine.Price);
        }

		/// <summary>
		/// Returns null when there is no Deployment and an empty list when the service returns
		/// null. Otherwise each machine is priced and the list is ordered by RoleInstanceName.
		/// </summary>
		protected override async Task<IList<VirtualMachine>> UpdateAllItemsAsync (bool forceRefresh)
		{
			if (this.Deployment == null)
			{
				Dalveno.Logger.LogWarning ("CloudServiceDetailsViewModel: UpdateAllItemsAsync - Deployment was null!");
				return null;
			}
			var result = await this.DataService.GetVirtualMachinesAsync (this.Deployment.SubscriptionId, this.Deployment.CloudServiceName, forceRefresh);

			// update Price 
			if (result != null)
			{
				foreach (var item in result)
				{
					item.Price = this.GetPrice (item);
				}

				return result.OrderBy (v => v.RoleInstanceName).ToList ();
			}
			return new List<VirtualMachine> ();
		}

		#endregion

		#region Non-UPdate commands

		/// <summary>
		/// Only these two transitional statuses make the polling loop fetch the deployment.
		/// </summary>
		private static bool IsPendingState (Deployment deployment)
		{
			return deployment.Status == DeploymentStatus.Starting || deployment.Status == DeploymentStatus.Suspending;
		}

		/// <summary>
		/// Marking the deployment Starting puts it into a pending state, so the polling loop begins
		/// tracking the transition.
		/// </summary>
		protected override async Task StartItemsMethod (VirtualMachine[] items)
		{
			await base.StartItemsMethod (items);
			if (this.Deployment.Status == DeploymentStatus.Suspended || this.Deployment.Status == DeploymentStatus.SuspendedTransitioning)
				this.Deployment.Status = DeploymentStatus.Starting;
		}

		/// <summary>
		/// Example: with 4 machines, stopping all 4 marks the deployment Suspending. Stopping 1
		/// marks it Suspending only if the other 3 all satisfy StartItemsCondition.
		/// </summary>
		protected override async Task StopItemsMethod (VirtualMachine[] items)
		{
			await base.StopItemsMethod (items);
			if (this.Groups != null)
			{
				var refreshedDuringBusyTimeFrame = (items.Length != this.Groups.Sum (g => g.Count));
				if (!refreshedDuringBusyTimeFrame || this.Groups.All (p => p.Where (vm => !items.Contains (vm)).All (StartItemsCondition)))
					this.Deployment.Status = DeploymentStatus.Suspending;
			}
		}

		/// <summary>
		/// Recomputes the deployment total after the base start completes, when groups are loaded.
		/// </summary>
		protected override async Task StartItemsAsync ()
		{
			await base.StartItemsAsync ();
			if (this.Groups != null)
				this.Deployment.Price = this.GetDeploymentPrice();
		}

		/// <summary>
		/// Recomputes the deployment total after the base stop completes, when groups are loaded.
		/// </summary>
		protected override async Task StopItemsAsync ()
		{
			await base.StopItemsAsync ();
			if (this.Groups != null)
				this.Deployment.Price = this.GetDeploymentPrice ();
		}

		/// <summary>
		/// Recomputes the deployment total after a single machine is started or stopped, when
		/// groups are loaded.
		/// </summary>
		protected override async Task ToggleStartStopAsync (VirtualMachine item)
		{
			await base.ToggleStartStopAsync (item);
			if (this.Groups != null)
				this.Deployment.Price = this.GetDeploymentPrice();
		}

		#endregion
	}
}
