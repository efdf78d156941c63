/*
 * Manages a list of cloud service deployments on top of BaseItemListViewModel: it loads and prices
 * them, decides which can be started, stopped or deleted, and runs deletion. UpdateAllItemsAsync
 * fetches the deployments of every cloud service in every subscription in parallel, prices each
 * one and sorts the result by cloud service name. UpdateItemAsync does the same for a single
 * deployment. Deletion runs from DeleteCommand through ConfirmDeleteAsync, which warns about unfit
 * selections and asks for confirmation before handing the fit ones to DeleteAsync. DeleteAsync
 * pauses periodic updates while it changes the lists, and restores status, selection mode and
 * updates in a finally block.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;
using Cirrious.MvvmCross.Plugins.Messenger;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using static Elnono.AppFactory.Framework.Core.Dalveno;
namespace Elnono.MobileAzureManager.Core.ViewModels
{
	public class CloudServicesViewModel : BaseItemListViewModel<Deployment>
	{
		public ProInvokerCommandAsync DeleteCommand { get; private set; }
		// BaseItemListViewModel<Deployment>
		public CloudServicesViewModel(IDataService dataService, IExtendedPurchaseService purchaseService, IMvxMessenger messenger, IAzurePriceService priceService)
			: base(dataService, purchaseService, messenger, priceService)
		{
			DeleteCommand = new ProInvokerCommandAsync(ConfirmDeleteAsync, CanDeleteCommandExecute, int.MaxValue);
		}

		/// <summary>
		/// Does nothing if the item is null or Groups is null; otherwise turns on selection mode
		/// and selects the deployment in the first group that contains it and has not already
		/// selected it.
		/// </summary>
		protected override void QuickSelect(object item)
		{
			var cs = item as Deployment;
			if (Groups == null || cs == null)
				return;
			SelectionMode = true;

			foreach (SelectableGroupCollection<string, Deployment>.Group g in Groups)
			{
				if (g.Contains(cs) && !g.SelectedItems.Contains(cs))
				{
					g.SelectedItems.Add(cs);
					break;
				}
			}
		}

		protected override void CommandsCanExecuteChanged()
		{
			base.CommandsCanExecuteChanged();
			// DeleteCommand is declared here, so the base refresh would not update it; raising it
			// keeps its enabled state in step with Status and the selection.
			DeleteCommand.RaiseCanExecuteChanged();
		}

		bool CanDeleteCommandExecute()
		{
			// Enabled only when not busy and when at least one selected item in any group is
			// Running or Suspended, so a selection in any other state leaves it disabled.
			return Status != ViewModelStatus.Busy && Groups != null && Groups.Count > 0 && Groups.Any(g => g.SelectedItems.Any(CloudServiceDeleteCondition));
		}

		/// <summary>
		/// Exact complement of CloudServiceDeleteCondition: true for null or for any status other
		/// than Suspended and Running.
		/// </summary>
		static bool CloudServiceUnfitForDeletion(Deployment deployment)
		{
			return deployment == null || (deployment.Status != DeploymentStatus.Suspended && deployment.Status != DeploymentStatus.Running);
		}

		async Task ConfirmDeleteAsync()
		{
			var unfit = GetSelectedItemsForCondition(CloudServiceUnfitForDeletion, false);
			// Unfit items only trigger a notice; deletion still goes on with the fit items
			// selected alongside them.
			if (unfit.Any())
			{
				await MessageDialog.ShowAsync(CoreStrings.UserMessage_DeleteCloudServiceUnfitServiceSelected_Message);
			}

			var toDelete = GetSelectedItemsForCondition(CloudServiceDeleteCondition, false);

			// A count of 2 or more picks the plural text; 1, and also 0, pick the singular text.
			await MessageDialog.ShowConfirmDialogAsync(CoreStrings.UserMessage_DeleteCloudServiceConfirmation_Title, toDelete.Count > 1 ? CoreStrings.UserMessage_DeleteCloudServiceConfirmation_Message_Plural : CoreStrings.UserMessage_DeleteCloudServiceConfirmation_Message_Singular, CoreStrings.Global_Ok, CoreStrings.Global_Cancel,
				delete =>
				{
					if (delete)
						DeleteAsync(toDelete);
					return Task.FromResult(true);
				});
		}

		void RemoveDeploymentsFromGroupsAndSubscription(IList<Deployment> toDelete)
		{
			// Walks both levels backwards so RemoveAt does not shift indexes that are still to be
			// visited; items are matched on PrivatId.
			for (int i = Groups.Count - 1; i >= 0; i--)
			{
				for (int j = Groups[i].Count - 1; j >= 0; j--)
				{
					if (toDelete.Any(d => d.PrivatId == Groups[i][j].PrivatId))
						Groups[i].RemoveAt(j);
				}
			}
			foreach (Subscription sub in Subscriptions)
				if (sub.CloudServices != null)
					sub.CloudServices = sub.CloudServices.Where(cs => toDelete.All(tcs => tcs.SubscriptionId != cs.SubscriptionId || tcs.CloudServiceName != cs.Name)).ToList();
		}

		async void DeleteAsync(IList<Deployment> toDelete)
		{
			await Invoker.InvokeSafe(async () =>
			{
				if (Groups == null)
					return;
				Status = ViewModelStatus.Busy;
				try
				{
					// Periodic updates stop before the local lists change and restart only in the
					// finally block.
					StopPeriodicUpdate();
					RemoveDeploymentsFromGroupsAndSubscription(toDelete);
					await DataService.DeleteCloudServicesAsync(toDelete.ToArray());
					await MessageDialog.ShowAsync(toDelete.Count > 1 ? CoreStrings.UserMessage_DeleteCloudServiceSuccess_Message_Plural : CoreStrings.UserMessage_DeleteCloudServiceSuccess_Message_Singular);
				}
				finally
				{
					SelectionMode = false;
					Status = ViewModelStatus.Available;
					// The refresh is posted to the main thread and is not awaited here.
					InvokeOnMainThread(async () =>
						{
							await RefreshItemsAsync();
						});
					StartPeriodicUpdate();
				}
			}, CustomDeleteErrorHandling);
		}

		static bool CloudServiceDeleteCondition(Deployment deployment)
		{
			return deployment != null && (deployment.Status == DeploymentStatus.Suspended || deployment.Status == DeploymentStatus.Running);
		}

		async Task<bool> CustomDeleteErrorHandling(Exception exception)
		{
			var comException = exception as CommunicationException;
			// Only a ServiceTransmissionFailure is handled: the user is told and the list is
			// refreshed without forcing, then true is returned. Any other exception returns false.
			if (comException != null && comException.Failure == CommunicationFailure.ServiceTransmissionFailure)
			{
				var title = CoreStrings.UserMessage_DeleteVMFailure_Title;
				var message = CoreStrings.UserMessage_DeleteVMFailure_Message_Plural;
				await MessageDialog.ShowAsync(title, message);
				await RefreshItemsAsync(forceRefresh: false);
				return true;
			}
			return false;
		}

		protected override void UpdateOldItemProperties(ref Deployment oldItem, Deployment newItem)
		{
			// Copies the changing fields onto the existing instance, so the list keeps the same
			// object.
			oldItem.Status = newItem.Status;
			oldItem.Locked = newItem.Locked;
			oldItem.Slot = newItem.Slot;
			oldItem.Url = newItem.Url;
			oldItem.Location = newItem.Location;
			oldItem.Price = newItem.Price;
			oldItem.Instances = newItem.Instances;
		}

		protected override async Task<Deployment> UpdateItemAsync(Deployment item, bool forceRefresh)
		{
			var deployment = await DataService.GetDeploymentAsync(item.SubscriptionId, item.CloudServiceName, item.PrivatId, forceRefresh);

			// calculate price
			deployment.Price = CalculateDeploymentPrice(deployment);
			return deployment;
		}

		double CalculateDeploymentPrice(Deployment deployment)
		{
			// Only Started instances add to the price. Each is priced with the current culture's
			// two-letter language, so a deployment with no started instances costs 0.
			var runningInstance = deployment.Instances.Where(i => i.PowerStatus == PowerStatus.Started);
			double sum = runningInstance.Sum(instance => PriceService.GetPrice(instance, CultureInfo.CurrentCulture.TwoLetterISOLanguageName));

			return sum;
		}

		protected override async Task<IList<Deployment>> UpdateAllItemsAsync(bool forceRefresh)
		{
			if (Subscriptions == null)
			{
				Logger.LogWarning("CloudServicesViewModel: UpdateAllItemsAsync - Subscriptions were null!");
				return null;
			}

			var csTasks = new List<Task<IList<Deployment>>>();
			foreach (Subscription subscription in Subscriptions)
			{
				// A subscription whose CloudServices is null is logged and skipped, not treated as
				// an error.
				if (subscription.CloudServices == null)
					Logger.LogWarning("CloudServicesViewModel: UpdateAllItemsAsync - CloudServices of susbcription id {0} was null!", subscription.Id);
				else
					foreach (CloudService cloudService in subscription.CloudServices)
						csTasks.Add(Task.Run(async () => await DataService.GetDeploymentsAsync(subscription.Id, cloudService.Name, forceRefresh)));
			}
			// If any fetch fails, awaiting WhenAll throws and no list is returned.
			var csResult = await Task.WhenAll(csTasks);

			var cloudServices = new List<Deployment>();
			foreach (IList<Deployment> csList in csResult)
			{
				foreach (Deployment item in csList)
					// calculate price
					item.Price = CalculateDeploymentPrice(item);
				cloudServices.AddRange(csList);
			}
			return cloudServices.OrderBy(deployment => deployment.CloudServiceName).ToList();
		}

		protected override bool IsPendingState(Deployment item)
		{
			// A deployment counts as pending while it is locked or in any state other than Running
			// or Suspended.
			return item.Locked || (item.Status != DeploymentStatus.Running && item.Status != DeploymentStatus.Suspended);
		}

		protected override async Task StopItemsMethod(Deployment[] items)
		{
			await DataService.StopAsync(items);
		}

		protected override async Task StartItemsMethod(Deployment[] items)
		{
			await DataService.StartAsync(items);
		}

		protected override bool StopItemsCondition(Deployment item)
		{
			// Only unlocked Running deployments can be stopped.
			return !item.Locked && item.Status == DeploymentStatus.Running;
		}

		protected override bool StartItemsCondition(Deployment item)
		{
			// Only unlocked Suspended deployments can be started.
			return !item.Locked && item.Status == DeploymentStatus.Suspended;
		}


		protected override async Task ShowDetailsViewModelAsync(Deployment item)
		{
			// The property names of the anonymous object are the parameter names the details view
			// model is given.
			await ShowViewModelAsync<CloudServiceDetailsViewModel>(new { subscriptionId = item.SubscriptionId, cloudServiceName = item.CloudServiceName, privateId = item.PrivatId });
		}
	}
}
