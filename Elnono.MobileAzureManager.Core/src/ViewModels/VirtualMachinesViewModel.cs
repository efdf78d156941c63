/*
 * Shows virtual machines from every subscription and cloud service as grouped, selectable lists
 * with a price per group, and lets the user start, stop, delete or regroup them. Loading makes one
 * data-service call per cloud service. GroupBySelectedProperty then rebuilds Groups by the key
 * chosen in GroupedBy, recalculating prices for started machines and carrying selections over.
 * Single-item refreshes and messenger updates or removals patch Groups in place, moving a machine
 * to another group when its key changes. GroupKeyPredicate and GetGroupKey must yield matching
 * keys for each grouping, or GetOrCreateGroup makes duplicate groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Analytics;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Extension;
using Elnono.MobileAzureManager.Core.Messages;
using static Elnono.AppFactory.Framework.Core.Dalveno;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;
using Cirrious.MvvmCross.ViewModels;

using System.Windows.Input;
using System.Threading;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
	/// <summary>
	/// Overrides the list base with VM-specific loading, pricing, start/stop rules and grouping,
	/// and adds delete and group-assignment commands.
	/// </summary>
	public class VirtualMachinesViewModel : BaseItemListViewModel<VirtualMachine>
    {
		#region fields
		/// <summary>
		/// Last grouping acted on; GroupedBySelectedItemChanged compares against it so repeated or
		/// self-triggered change events do no work.
		/// </summary>
		private VirtualMachineGrouping _lastSelectedGrouping;

		/// <summary>
		/// MvvmCross messenger subscriptions are weak by default, so holding the tokens keeps them
		/// alive until UnsubscribeMessages disposes them.
		/// </summary>
		private readonly MvxSubscriptionToken _vmUpdatedMessageToken;
		private readonly MvxSubscriptionToken _vmRemovedMessageToken;

		#endregion fields

		#region constructor
		public VirtualMachinesViewModel(IDataService dataService, IExtendedPurchaseService purchaseService, IMvxMessenger messenger, IAzurePriceService azurePriceService)
			: base(dataService, purchaseService, messenger, azurePriceService)
		{
			SetGroupedByCommand = new ProInvokerCommand<VirtualMachineGrouping>(SetGroupedBy);
			// Enabled only while CanShowGroupSelection sees at least one selected machine and the
			// view model is not busy.
			ShowGroupSelectionCommand = new ProInvokerCommandAsync(ShowGroupSelectionAsync, CanShowGroupSelection, int.MaxValue);
			// The views pass true for "delete with disks"; the delete methods take keepHarddisks.
			DeleteCommand = new ProInvokerCommandAsync<bool>(withDisks => ConfirmDeleteVirtualMachinesAsync(!withDisks), CanDeleteCommandExecute, int.MaxValue);
			// Handlers receive changes published by other view models; updates sent by this
			// instance are ignored in the handler.
			_vmUpdatedMessageToken = messenger.Subscribe<VirtualMachineUpdatedMessage>(VirtualMachineUpdatedMessageReceived);
			_vmRemovedMessageToken = messenger.Subscribe<VirtualMachineRemovedMessage>(VirtualMachineRemovedMessageReceived);
		}
		#endregion constructor

		#region commands

		public InvokerCommandAsync ShowGroupSelectionCommand { get; set; }

		public ICommand SetGroupedByCommand { get; set; }

		public SelectableCollection<VirtualMachineGrouping> GroupedBy { get; set; }

		public ProInvokerCommandAsync<bool> DeleteCommand { get; private set; }

		/// <summary>
		/// Returns false for null or empty Groups, or when nothing is selected; otherwise true
		/// unless Status is Busy.
		/// </summary>
		private bool CanShowGroupSelection()
		{
			if (Groups != null && Groups.Count > 0)
				if (Groups.Any(g => g.SelectedItems.Any()))
					return Status != ViewModelStatus.Busy;
			return false;
		}

		protected virtual async Task ConfirmDeleteVirtualMachinesAsync(bool keepHarddisks)
		{
			// Machines that are transitioning or in BusyRole are reported with a message but do
			// not stop the flow; only the remaining machines go on to confirmation.
			var unfitVMs = GetSelectedItemsForCondition(VirtualMachineUnfitForDeletion, false);
			if (unfitVMs.Any())
				await MessageDialog.ShowAsync(CoreStrings.UserMessage_DeleteVMUnfitVMSelected_Message);
			// Through DeleteCommand, CanDeleteCommandExecute requires at least one machine meeting
			// this condition, so toDelete normally holds at least one entry.
			var toDelete = GetSelectedItemsForCondition(VirtualMachineDeleteCondition, false);

			// Builds "confirmation, blank line, disk note": plural text when more than one
			// machine, and the disk note picked by keepHarddisks.
			var message = string.Format(
				"{0}{1}{1}{2}",
				toDelete.Count > 1
					? CoreStrings.UserMessage_DeleteVMConfirmation_Message_Plural
					: CoreStrings.UserMessage_DeleteVMConfirmation_Message_Singular, Environment.NewLine,
				keepHarddisks ? CoreStrings.UserMessage_DeleteVMConfirmation_Message_VHDKeep : CoreStrings.UserMessage_DeleteVMConfirmation_Message_VHDDeletion);

			// Deletion starts only from the confirm callback; cancelling leaves the selection and
			// status unchanged.
			await MessageDialog.ShowConfirmDialogAsync(
				CoreStrings.UserMessage_DeleteVMConfirmation_Title,
				message,
				CoreStrings.Global_Ok,
				CoreStrings.Global_Cancel,
				async delete =>
				{
					if (delete)
						DeleteVirtualMachinesAsync(keepHarddisks, toDelete);
				});
		}


		/// <summary>
		/// Runs the delete inside Invoker.InvokeSafe with CustomDeleteVirtualMachineErrorHandling
		/// as the handler; a null list is only logged.
		/// </summary>
		protected virtual async void DeleteVirtualMachinesAsync(bool keepHarddisks, IList<VirtualMachine> vmsToDelete)
		{
			if (vmsToDelete == null)
			{
				Logger.LogWarning("VirtualMachinesViewModel: DeleteVirtualMachinesAsync was called with null argument for 'vmsToDelete'");
				return;
			}
			Logger.LogInformation("VirtualMachinesViewModel: DeleteVirtualMachinesAsync => deleting {0} machines", vmsToDelete.Count);
			// The finally block always leaves selection mode, resets Status to Ok, refreshes
			// command states and restarts polling, whether the delete succeeded or threw.
			await Invoker.InvokeSafe(
			async () =>
			{
				if (Groups == null)
					return;
				Status = ViewModelStatus.Busy;
				try
				{
					// Polling is paused so no periodic refresh runs against machines that are
					// being deleted; the finally block resumes it.
					StopPeriodicUpdate();
					await DataService.DeleteVirtualMachineAsync(keepHarddisks, vmsToDelete.ToArray());
					await MessageDialog.ShowAsync(vmsToDelete.Count > 1 ? CoreStrings.UserMessage_DeleteVMSuccess_Message_Plural : CoreStrings.UserMessage_DeleteVMSuccess_Message_Singular);
				}
				catch (VirtualMachinesDeleteFailedException vmdfe)
				{
					// Machines the exception reports as failed are taken out of the caller's list
					// before rethrowing, leaving vmsToDelete with only the ones not reported as
					// failed.
					foreach (var vm in vmdfe.VirtualMachines)
						vmsToDelete.Remove(vm);
					throw;
				}
				finally
				{
					SelectionMode = false;
					Status = ViewModelStatus.Ok;
					CommandsCanExecuteChanged();
                    StartPeriodicUpdate();
				}
			},
				CustomDeleteVirtualMachineErrorHandling);
		}

		/// <summary>
		/// The bool argument is ignored; the command is enabled only when not busy and some group
		/// has a selected machine that passes VirtualMachineDeleteCondition.
		/// </summary>
		private bool CanDeleteCommandExecute(bool keepHarddisks)
		{
			if (Status != ViewModelStatus.Busy && Groups != null && Groups.Count > 0)
				return Groups.Any(g => g.SelectedItems.Any(VirtualMachineDeleteCondition));
			return false;
		}

		/// <summary>
		/// Exact negation of VirtualMachineDeleteCondition: true for any power state other than
		/// Started or Stopped, or for a BusyRole instance.
		/// </summary>
		private static bool VirtualMachineUnfitForDeletion(VirtualMachine vm)
		{
			return (vm.PowerStatus != PowerStatus.Started && vm.PowerStatus != PowerStatus.Stopped) || vm.InstanceStatus == InstanceStatus.BusyRole;
		}

		/// <summary>
		/// A machine may be deleted only when it is Started or Stopped and its instance is not
		/// BusyRole; for example, a Stopping machine fails.
		/// </summary>
		protected static bool VirtualMachineDeleteCondition(VirtualMachine vm)
		{
			return (vm.PowerStatus == PowerStatus.Started || vm.PowerStatus == PowerStatus.Stopped) && (vm.InstanceStatus != InstanceStatus.BusyRole);
		}

		#region error handling

		/// <summary>
		/// Returns true (handled) only for a CommunicationException with a Timeout failure: it
		/// shows the failure message and reloads the list, since the deletion outcome is unknown.
		/// Other exceptions return false and are not handled here.
		/// </summary>
		protected async Task<bool> CustomDeleteVirtualMachineErrorHandling(Exception exception)
		{
			var communicationException = exception as CommunicationException;
			if (communicationException != null && communicationException.Failure == CommunicationFailure.Timeout)
			{
				string title = CoreStrings.UserMessage_DeleteVMFailure_Title;
				string message = CoreStrings.UserMessage_DeleteVMFailure_Message_Plural;
				await MessageDialog.ShowAsync(title, message);
				await RefreshItemsAsync(false);
				return true;
			}
			return false;
		}

		#endregion error handling

		protected override void CommandsCanExecuteChanged()
		{
			// After the base commands, the delete and group-selection commands re-query their
			// CanExecute, and a property change on DeleteCommand makes bindings re-read it.
			base.CommandsCanExecuteChanged();

			ShowGroupSelectionCommand.RaiseCanExecuteChanged();
			DeleteCommand.RaiseCanExecuteChanged();
			ShowGroupSelectionCommand.RaiseCanExecuteChanged();

			RaisePropertyChanged(() => DeleteCommand);
		}

		#endregion commands

		#region Groupiung

		#region properties

		// NEVER call this method directly! Only use the public properties!
		private async void GroupedBySelectedItemChanged(object sender, EventArgs e)
		{
			// Set by the refuse action below; when true, the new grouping is neither saved nor
			// applied.
			bool shouldCancel;
			var selected = GroupedBy.SelectedItem;
			// Skips events where the selection equals the last one handled, including the event
			// raised by the reset to Default below.
			if (selected != _lastSelectedGrouping)
			{
				_lastSelectedGrouping = GroupedBy.SelectedItem;
				shouldCancel = false;
				await ProInvoker.InvokeSafeActionOnRefuse(
					action: () =>
					{
						InvokeOnMainThread(() =>
						{
							// _lastSelectedGrouping is set before SelectedItem so that the change
							// event raised by this reset finds no difference and returns at once.
							_lastSelectedGrouping = VirtualMachineGrouping.Default;
							GroupedBy.SelectedItem = VirtualMachineGrouping.Default;
						});
						shouldCancel = true;
						return;
					});

				// The saved grouping is what InitializeAsync loads next time; Groups is then
				// rebuilt with the new key.
				if (!shouldCancel)
				{
					await DataService.SaveVirtualMachineGroupAttribute(GroupedBy.SelectedItem);
					if (Groups != null)
						Groups = GroupBySelectedProperty(Groups);
				}
			}
		}


		#endregion properties

		/// <summary>
		/// Assigns only on a real change, so the SelectedItemChanged handler runs only when the
		/// grouping actually differs.
		/// </summary>
		private void SetGroupedBy(VirtualMachineGrouping virtualMachineGrouping)
		{
			if (GroupedBy.SelectedItem != virtualMachineGrouping)
			{
				GroupedBy.SelectedItem = virtualMachineGrouping;
			}
		}

		/// <summary>
		/// A machine is added to the first group that contains it and has not yet selected it. A
		/// MamVirtualMachineGroup toggles its SelectAll. Both switch on selection mode, and any
		/// other item is only logged.
		/// </summary>
		protected override void QuickSelect(object item)
		{
			if (Groups == null) return;

			var vm = item as VirtualMachine;
			if (vm != null)
			{
				SelectionMode = true;
				foreach (var group in Groups)
				{
					if (group.Contains(vm) && !group.SelectedItems.Contains(vm))
					{
						group.SelectedItems.Add(vm);
						break;
					}
				}
				return;
			}
			var mamGroup = item as MamVirtualMachineGroup;
			if (mamGroup != null)
			{
				SelectionMode = true;
				mamGroup.SelectAll = !mamGroup.SelectAll;
				return;
			}
			Logger.LogVerbose("VirtualMachinesViewModel: QuickSelect - could not interpret item of type {0}", item.GetType());
		}

		#endregion Groupiung

		#region Navigation

		/// <summary>
		/// GroupedBy is created first because both branches below use it.
		/// </summary>
		protected override async Task InitializeAsync(IMvxBundle parameters)
		{
			InitializeGroupedBy();
			bool navigationHandled = false;
			if (parameters != null)
			{
				// Tile navigation forwards straight to the details view and skips loading the
				// list.
				navigationHandled = await HandleNavigationParameter(parameters);
			}

			if (!navigationHandled)
			{
				try
				{
					Status = ViewModelStatus.Busy;
					// Restores the saved grouping before the base initialization loads items, so
					// the first grouping already uses it; Status returns to Ok even if loading
					// throws.
					var lastOne = GroupedBy;

					var tmp = await DataService.LoadVirtualMachineGroupAttribute();
					lastOne.SelectedItem = tmp;
					await base.InitializeAsync(parameters);
				}
				finally
				{
					Status = ViewModelStatus.Ok;
				}
			}
		}

		/// <summary>
		/// Does nothing when no machine is selected. One machine passes its identifying fields;
		/// several pass only a joined key list.
		/// </summary>
		private async Task ShowGroupSelectionAsync()
		{
			var selectedItems = Groups.SelectMany(g => g.SelectedItems).ToList();

			if (selectedItems.Count >= 1)
				if (selectedItems.Count == 1)
				{
					// Single VM case
					var vm = selectedItems.First();

					await ShowViewModelAsync<SelectGroupViewModel>(new {roleInstanceName = vm.RoleInstanceName, currentGroupTag = vm.CustomGroupTag, subscriptionId = vm.SubsriptionId, cloudServiceName = vm.CloudServiceName});
				}
				else
					// Multiple VMs case
					await ShowViewModelAsync<SelectGroupViewModel>(new
					{
						uniqKeys = selectedItems.Aggregate(string.Empty, (current, virtualMachine) => current + string.Format("{0};", virtualMachine.UniqueKey))
					});

		}

		/// <summary>
		/// Offers five groupings and starts at Default; InitializeAsync then replaces the choice
		/// with the saved one.
		/// </summary>
		protected virtual void InitializeGroupedBy()
		{
			var toAdd = new SelectableCollection<VirtualMachineGrouping>
			{
				VirtualMachineGrouping.Location,
					VirtualMachineGrouping.PowerStatus,
					VirtualMachineGrouping.CloudService,
					VirtualMachineGrouping.Subscription,
					VirtualMachineGrouping.Default
			};
			GroupedBy = toAdd;
			GroupedBy.SelectedItem = VirtualMachineGrouping.Default;

			// The local copy lets the unsubscribe action detach from this exact collection even if
			// GroupedBy is later replaced or set to null.
			var tmpGroup = GroupedBy;
			Events.Subscribe(() => { tmpGroup.SelectedItemChanged += GroupedBySelectedItemChanged; },
							 () => { tmpGroup.SelectedItemChanged -= GroupedBySelectedItemChanged; });
		}

		/// <summary>
		/// Returns true only when the bundle holds a "tileNavigation" key, after passing the whole
		/// bundle data to the details view.
		/// </summary>
		private async Task<bool> HandleNavigationParameter(IMvxBundle parameters)
		{
			if (parameters != null)
			{
				if (parameters.Data.ContainsKey("tileNavigation"))
				{
					// Tile support
					await ShowViewModelAsync<VirtualMachineDetailsViewModel>(parameters.Data);
					return true;
				}
			}
			return false;
		}
#endregion Navigation

		#region abstract

		/// <summary>
		/// This will set the prices of the VMs and group the VMs by grouping key (CloudService, PowerStatus, Location)
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		protected override SelectableGroupCollection<string, VirtualMachine> GroupBySelectedProperty(SelectableGroupCollection<string, VirtualMachine> result)
		{
			// Creating a fresh structure without old grouping, copying the original groups as a new complete VM list 
			if (result == null)
			{
				// With no input, the result is a collection holding one empty group rather than
				// null.
				var basicResult = new SelectableGroupCollection<string, VirtualMachine>();
				basicResult.Add(new SelectableGroupCollection<string, VirtualMachine>.Group());
				return basicResult;
			}
			// Builds a new collection instead of editing the old one, so groups made for another
			// grouping key disappear and only groups that receive a machine exist.
			var vmGroups = result.ToArray();
			var grouped = new SelectableGroupCollection<string, VirtualMachine>();
			foreach (var group in vmGroups)
			{
				var vms = group.ToArray();

				foreach (var vm in vms)
				{
					// Now let the derived groupviewmodels decide if the group should contain this VM
					if (DontGroupThisVirtualMachine(vm))
						continue;

					// The price is only recalculated for started VMs
					if (vm.PowerStatus == PowerStatus.Started)
					{
						// Machines that are not started keep their current Price; GetPrice would
						// return 0 for them anyway.
						vm.Price = GetPrice(vm);
					}

					// Under Default grouping the predicate matches any group, so every machine
					// lands in one group with an empty key.
					var mamGroup = GetOrCreateGroup(grouped, vm);

					// Created ordered group containing all vms of the original group
					mamGroup.AddOrdered(vm, CompareVMsByRoleInstanceName);

					// Calculate Price
					mamGroup.Price += vm.Price;

					// Carries the selection over, so changing the grouping does not clear what the
					// user selected.
					if (group.SelectedItems.Contains(vm))
						mamGroup.SelectedItems.Add(vm);
				}
			}
			return grouped;
		}

		#region helper methods

		/// <summary>
		/// This is a decider for GroupBySelectedProperty
		/// </summary>
		/// <param name="virtualMachine"></param>
		/// <returns></returns>
		protected virtual bool DontGroupThisVirtualMachine(VirtualMachine virtualMachine)
		{
			// The base version keeps every machine; overrides can return true to leave a machine
			// out of the rebuilt Groups.
			return false;
		}

		protected MamVirtualMachineGroup GetOrCreateGroup(SelectableGroupCollection<string, VirtualMachine> groups, VirtualMachine virtualMachine)
		{
			// Returns null when groups or GroupedBy is null, or when no group matches the
			// predicate for the current grouping.
			var group = groups == null || GroupedBy == null ? null : groups.FirstOrDefault(GroupKeyPredicate(GroupedBy.SelectedItem, virtualMachine)) as MamVirtualMachineGroup;
			if (group != null)
				return group;

			// The key must match what GroupKeyPredicate tests for the same grouping, so later
			// lookups find this group instead of creating a second one.
			group = new MamVirtualMachineGroup
			{
				Key = GetGroupKey(GroupedBy == null ? VirtualMachineGrouping.Default : GroupedBy.SelectedItem, virtualMachine)
			};

			// Update visuals if SelectedItems change
			Events.Subscribe(() => { group.SelectedItemChanged += OnSelectedItemChanged; },
							 () => { group.SelectedItemChanged -= OnSelectedItemChanged; });

			Events.Subscribe(() => { group.PublicPropertyChanged += OnGroupPropertyChanged; },
							 () => { group.PublicPropertyChanged -= OnGroupPropertyChanged;});

			// New groups are inserted in key order using CompareGroupsByKey.
			groups.AddOrdered(group, CompareGroupsByKey);

			return group;
		}

		protected virtual void OnGroupPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Returns true when g1 has a blank key and false when only g2 does; otherwise true when
		/// g1's key sorts after g2's key, ignoring case. For example "West" against "East" gives
		/// true.
		/// </summary>
		protected static bool CompareGroupsByKey(SelectableGroupCollection<string, VirtualMachine>.Group g1, SelectableGroupCollection<string, VirtualMachine>.Group g2)
		{
			if (String.IsNullOrWhiteSpace(g1.Key))
				return true;
			if (String.IsNullOrWhiteSpace(g2.Key))
				return false;
			return String.Compare(g1.Key, g2.Key, StringComparison.CurrentCultureIgnoreCase) > 0;
		}

		protected static bool CompareVMsByRoleInstanceName(VirtualMachine v1, VirtualMachine v2)
		{
			// Only the length of the shorter name is compared, and a length of 1 is used when
			// either name is null. For "vm10" against "vm2" it compares "vm1" with "vm2" and
			// returns false; "web" against "web01" compares equal and also returns false.
			return String.Compare(v1.RoleInstanceName, 0, v2.RoleInstanceName, 0,
				v1.RoleInstanceName == null || v2.RoleInstanceName == null ? 1 : v1.RoleInstanceName.Length < v2.RoleInstanceName.Length ? v1.RoleInstanceName.Length : v2.RoleInstanceName.Length,
				StringComparison.CurrentCultureIgnoreCase) > 0;
		}

		#endregion helper methods

		#region static helper methods

		/// <summary>
		/// Returns a predicate for the given grouping enum, this predicate is used to determine if a <paramref name="g"/> (VMGroup)
		/// is for this <paramref name="virtualMachine"/> (VM)
		/// </summary>
		/// <param name="groupingEnum"></param>
		/// <param name="virtualMachine"></param>
		/// <returns></returns>
		protected static Func<SelectableGroupCollection<string, VirtualMachine>.Group, bool> GroupKeyPredicate(VirtualMachineGrouping groupingEnum, VirtualMachine virtualMachine)
		{
			// Each case must accept exactly the key GetGroupKey returns for the same grouping; an
			// unknown value throws ArgumentOutOfRangeException.
			switch (groupingEnum)
			{
				case VirtualMachineGrouping.Default:
					// Default matches any non-null group, which puts every machine into the first
					// group found.
					return g => g != null;
				case VirtualMachineGrouping.Location:
					return g => g.Key == virtualMachine.Location;
				case VirtualMachineGrouping.PowerStatus:
					return g => g.Key == virtualMachine.PowerStatus.ToString();
				case VirtualMachineGrouping.CloudService:
					return g => g.Key == virtualMachine.CloudServiceName;
				case VirtualMachineGrouping.Subscription:
					return g => g.Key == virtualMachine.SubscriptionName;
				case VirtualMachineGrouping.Custom:
					// A blank custom tag is compared as the localized default label, just as
					// GetGroupKey stores it.
					return g => g.Key == (String.IsNullOrWhiteSpace(virtualMachine.CustomGroupTag)
						? CoreStrings.View_VirtualMachineGrouping_Label_EmptyCustomTagDefaultValue
						: virtualMachine.CustomGroupTag);
				default:
					throw new ArgumentOutOfRangeException("groupingEnum");
			}
		}

		/// <summary>
		/// Returns the key for the switch of <see cref="groupingEnum"/> - used in <see cref="GetOrCreateGroup"/> to assing a VM to a group
		/// </summary>
		/// <param name="groupingEnum"></param>
		/// <param name="virtualMachine"></param>
		/// <returns></returns>
		private static string GetGroupKey(VirtualMachineGrouping groupingEnum, VirtualMachine virtualMachine)
		{
			// Keys are taken straight from the machine's properties; PowerStatus uses the enum
			// name, for example "Started".
			switch (groupingEnum)
			{
				case VirtualMachineGrouping.Default:
					return string.Empty;
				case VirtualMachineGrouping.Location:
					return virtualMachine.Location;
				case VirtualMachineGrouping.PowerStatus:
					return virtualMachine.PowerStatus.ToString();
				case VirtualMachineGrouping.CloudService:
					return virtualMachine.CloudServiceName;
				case VirtualMachineGrouping.Subscription:
					return virtualMachine.SubscriptionName;
				case VirtualMachineGrouping.Custom:
					if (!String.IsNullOrWhiteSpace(virtualMachine.CustomGroupTag))
						return virtualMachine.CustomGroupTag;
					return CoreStrings.View_VirtualMachineGrouping_Label_EmptyCustomTagDefaultValue;

				default:
					throw new ArgumentOutOfRangeException("groupingEnum");
			}
		}

		#endregion static helper methods


		#endregion Groupiung

		#region abstract methods
		protected override void UpdateOldItemProperties(ref VirtualMachine oldItem, VirtualMachine newItem)
		{
			// Only status, address, description and price are copied; identity fields stay as they
			// are because the machine is matched by identity.
			oldItem.PowerStatus = newItem.PowerStatus;
			oldItem.InstanceStatus = newItem.InstanceStatus;
			oldItem.PublicVirtualIpAddress = newItem.PublicVirtualIpAddress;
			oldItem.Description = newItem.Description;
			// A started machine reporting no price gets one from the price service; PowerStatus
			// has already been copied by then. Any other case takes the new price as it is,
			// including 0 for stopped machines.
			if (newItem.PowerStatus == PowerStatus.Started && newItem.Price <= 0)
				oldItem.Price = PriceService.GetPrice(oldItem);
			else
				oldItem.Price = newItem.Price;
		}

		protected override async Task<VirtualMachine> UpdateItemAsync(VirtualMachine item, bool forceRefresh)
		{
			// Always asks for fresh data, whatever forceRefresh says; a null result means the
			// machine was not found and is passed back as null.
			var newItem = await DataService.GetVirtualMachineAsync(item.SubsriptionId, item.CloudServiceName, item.RoleInstanceName, refreshData: true);
			if (newItem == null)
				return null;
			newItem.Price = GetPrice(newItem);

			// Send update notification if necessary
			if ((!item.Equals(newItem)))
				Messenger.Publish(new VirtualMachineUpdatedMessage(this, newItem));

			return newItem;
		}

		protected double GetPrice(VirtualMachine item)
		{
			// Started machines are priced in the two-letter language of the current culture, for
			// example "en"; null or non-started machines cost 0.0.
			if (item != null && item.PowerStatus == PowerStatus.Started)
				return PriceService.GetPrice(item, System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
			return 0.0;
		}

		protected override async Task<IList<VirtualMachine>> UpdateAllItemsAsync(bool forceRefresh)
		{
			// Returns null instead of an empty list when no subscriptions are loaded yet.
			if (Subscriptions == null)
			{
				Logger.LogWarning("VirtualMachinesViewModel: UpdateAllItemsAsync - Subscriptions were null!");
				return null;
			}

			var tmpTrackerParameters = new Dictionary<string, string>();
			// Times the load under "LoadVms"; the machine count is added to the tracker's
			// parameters before it is disposed at the end of the block.
			using (var tracker = Dalveno.Tracker.TrackDuration("LoadVms", tmpTrackerParameters))
			{
				var vmTasks = new List<Task<IList<VirtualMachine>>>();
				foreach (var subscription in Subscriptions)
				{
					if (subscription.CloudServices == null)
					{
						Logger.LogWarning("VirtualMachinesViewModel: UpdateAllItemsAsync - CloudServices of susbcription id {0} was null!", subscription.Id);
						continue;
					}
					foreach (var cloudService in subscription.CloudServices)
					{	

						// The local copy gives each task its own cloud service to capture.
						var tmpCloudService = cloudService;
						// One task per cloud service, all started before any is awaited, so the
						// services load in parallel.
						var task = Task.Run(async () => await DataService.GetVirtualMachinesAsync(tmpCloudService.SubscriptionId, tmpCloudService.Name, refreshData: forceRefresh));

						vmTasks.Add(task);
					}
				}

				var result = new List<VirtualMachine>();
				// Waits for all tasks; if any one fails, the exception comes out of this await.
				var vmLists = await Task.WhenAll(vmTasks);
				foreach (var vmList in vmLists)
				{
					result.AddRange(vmList);
				}

				// Diag
				tmpTrackerParameters.Add("Virtual Machines", result.Count.ToString());

				// update messages          
				if (result.Count > 0)
					Messenger.Publish(new VirtualMachineUpdatedMessage(this, result));

				// Results are sorted by RoleInstanceName no matter which service each task
				// belonged to.
				return result.OrderBy(v => v.RoleInstanceName).ToList();
			}
		}

		protected override async Task UpdateItem(SelectableGroupCollection<string, VirtualMachine>.Group group, VirtualMachine item)
		{
			Action invokeOnMainThreadAction = null;
			var oldItem = item;
			if (oldItem != null)
			{	
				var newItem = await UpdateItemAsync(oldItem, true);
				if (newItem == null)
				{
					Logger.LogInformation("VirtualMachinesViewModel: UpdateItem => newItem was null!");
					return;
				}
				// The delta is taken before UpdateOldItemProperties copies the new price; old 0.5
				// and new 0.7 add 0.2 to the group total.
				var priceDelta = newItem.Price - oldItem.Price;
				UpdateOldItemProperties(ref oldItem, newItem);
				
				// We have to check if the CloudService is still what it should be - if not we have to split groups
				// The groupkey is dependend only on oldItem properties, because the newItem has the same properties as the oldItem
				if (GroupedBy != null && group.Key != GetGroupKey(GroupedBy.SelectedItem, item))
				{
					
					// Remove from old, add to new
					invokeOnMainThreadAction = () =>
					{
						// The move runs on the main thread because it changes collections the view
						// is bound to. Both group totals are recalculated from their members, the
						// selection moves with the machine, and an emptied group is removed.
						var newGroup = GetOrCreateGroup(Groups, item);
						newGroup.AddOrdered(item, CompareVMsByRoleInstanceName);
						newGroup.Price = newGroup.Sum(vm => vm.Price);
						group.Remove(item);
						if (group is MamVirtualMachineGroup)
							((MamVirtualMachineGroup)group).Price = group.Sum(vm => vm.Price);
						if (group.SelectedItems.Remove(item))
							newGroup.SelectedItems.Add(item);
						if (group.Count < 1)
							Groups.Remove(group);
					};
				}
				else
				{
					// The machine stays in its group, so only the price delta is applied to the
					// total.
					if (group is MamVirtualMachineGroup)
					{
						var mamGroup = group as MamVirtualMachineGroup;
						mamGroup.Price += priceDelta;
					}
				}
				if (invokeOnMainThreadAction != null)
					InvokeOnMainThread(invokeOnMainThreadAction);
			}
		}

		/// <summary>
		/// Starting and Stopping count as pending; null and every other state do not.
		/// </summary>
		protected override bool IsPendingState(VirtualMachine item)
		{
			if (item == null)
				return false;
			return item.PowerStatus == PowerStatus.Starting || item.PowerStatus == PowerStatus.Stopping;
		}

		protected override async Task StopItemsMethod(VirtualMachine[] items)
		{
			await DataService.StopAsync(items);
		}

		protected override async Task StartItemsMethod(VirtualMachine[] items)
		{
			await DataService.StartAsync(items);
		}

		/// <summary>
		/// Only Started machines can be stopped and only Stopped machines started; null never
		/// qualifies.
		/// </summary>
		protected override bool StopItemsCondition(VirtualMachine item)
		{
			if(item == null) 
				return false;
			return item.PowerStatus == PowerStatus.Started;
		}

		protected override bool StartItemsCondition(VirtualMachine item)
		{
			if (item == null)
				return false;
			return item.PowerStatus == PowerStatus.Stopped;
		}

		protected override async Task ShowDetailsViewModelAsync(VirtualMachine item)
		{
			await ShowViewModelAsync<VirtualMachineDetailsViewModel>(new { subscriptionId = item.SubsriptionId, cloudServiceName = item.CloudServiceName, roleInstanceName = item.RoleInstanceName });
		}
		#endregion abstract methods

		#region private update methods

		/// <summary>
		/// Received the status changes of VirtualMachines from the service and updates the Groups displayed
		/// </summary>
		/// <param name="message"></param>
		protected virtual void VirtualMachineUpdatedMessageReceived(VirtualMachineUpdatedMessage message)
		{
			// Skips messages this instance published from UpdateItemAsync or UpdateAllItemsAsync.
			if (message.Sender == this)
				return;

			Logger.LogVerbose("VirtualMachinesViewModel: VirtualMachineUpdatedMessage => received");
			if (Groups == null)
				return;

			var newItems = message.GetItemsCopy();
			foreach (var newItem in newItems)
			{
				// If my VMs are affected, update them
				var group = Groups.FirstOrDefault(g => g.Any(vm => vm.UniqueKey == newItem.UniqueKey)) as MamGroup<string, VirtualMachine>;
				if (group == null)
					continue;
				for (var i = 0; i < group.Count; i++)
				{
					if (group[i].UniqueKey == newItem.UniqueKey)
					{
						var item = newItem;
						var oldItem = group[i];
						// The displayed instance is updated in place on the main thread; group
						// membership is not re-evaluated here.
						InvokeOnMainThread(() => UpdateOldItemProperties(ref oldItem, item));
						Logger.LogVerbose("VirtualMachinesViewModel: VirtualMachineUpdatedMessage => Updated VM '{0}'", item.UniqueKey);
						break;
					}
				}
				// The group total is recalculated from all its members rather than adjusted by a
				// delta.
				group.Price = group.Sum(vm => vm.Price);
			}
		}

		private void VirtualMachineRemovedMessageReceived(VirtualMachineRemovedMessage message)
		{
			// Works on a copy of the message's item list.
			var removedItems = message.GetItemsCopy();
			Logger.LogVerbose("VirtualMachinesViewModel: VirtualMachineRemovedMessage => received");
			if (Groups == null)
				return;
			foreach (var vmToDelete in removedItems)
			{
				// Finds the group showing the removed machine by UniqueKey; machines not shown
				// here are skipped.
				var parentGroup = Groups.FirstOrDefault(g => g.Any(vm => vm.UniqueKey == vmToDelete.UniqueKey));
				if (parentGroup == null)
					continue;
				Action action = null;
				for (var i = 0 ; i < parentGroup.Count ; i ++)
				{
					if (parentGroup[i].UniqueKey == vmToDelete.UniqueKey)
					{
						Logger.LogVerbose("VirtualMachinesViewModel: VirtualMachineRemovedMessage => Removing VM '{0}' from group '{1}'", vmToDelete.UniqueKey, parentGroup.Key);
						if (action == null)
							action = () => parentGroup.RemoveAt(i);
						InvokeOnMainThread(action);
						break;
					}
				}
			}
			// Rebuilding after the removals drops groups left empty, because
			// GroupBySelectedProperty creates groups only for machines it places.
			InvokeOnMainThread(() => Groups = GroupBySelectedProperty(Groups));
		}
		#endregion

		#region clean
		public override void UnsubscribeMessages()
		{
			// Disposes each MamVirtualMachineGroup before the base unsubscribes its messages.
			if (Groups != null)
			{
				foreach (var group in Groups.Where(group => group is MamVirtualMachineGroup))
				{
					((MamVirtualMachineGroup)group).Dispose();
				}
			}
			base.UnsubscribeMessages();
			// Disposing the tokens ends both messenger subscriptions made in the constructor.
			if (_vmRemovedMessageToken != null)
				_vmRemovedMessageToken.Dispose();

			if (_vmUpdatedMessageToken != null)
				_vmUpdatedMessageToken.Dispose();

			if (GroupedBy != null)
			{
				// Clearing and nulling GroupedBy means later GetOrCreateGroup calls fall back to
				// Default grouping.
				GroupedBy.Clear();
				GroupedBy = null;
			}
		}
		#endregion
	}
}
