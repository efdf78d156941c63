using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Providers;
using Elnono.MobileAzureManager.Core.Resources;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Elnono.MobileAzureManager.Core.Services
{
    public partial class DataService : IDataService
    {
        private readonly ICloudDataProvider _dataProvider;
        private readonly ILocalStorageProvider _localStorageProvider;
        private readonly IExtendedPurchaseService _purchaseService;
        private readonly IPublishSettingsService _publishSettingsService;
        private readonly ICachingService _cachingService;
        /// <summary>
        /// Keys of VMs this service has already deleted. Parallel delete tasks share this list, so
        /// every read and write goes through lock(_deletedVMs).
        /// </summary>
        private readonly List<string> _deletedVMs = new List<string>();
        private readonly IMvxMessenger _mvxMessenger;
        private readonly MvxSubscriptionToken _newCertificateImportedMessageToken;
        private readonly MvxSubscriptionToken _certificateGotRemovedMessage;
        private const int RepeatOnExceptionMaxTries = 3;

        public DataService(ICloudDataProvider cloudDataProvider, ILocalStorageProvider localStorageProvider,
            IExtendedPurchaseService purchaseService, IPublishSettingsService publishSettingsService,
            IMvxMessenger mvxMessenger, ICachingService cachingService)
        {
            _dataProvider = cloudDataProvider;
            _localStorageProvider = localStorageProvider;
            _purchaseService = purchaseService;
            _publishSettingsService = publishSettingsService;
            _mvxMessenger = mvxMessenger;
            _cachingService = cachingService;
            _newCertificateImportedMessageToken =
                mvxMessenger.Subscribe<NewCertificateImportedMessage>(
                    async m =>
                    {
                        // The cached subscription list is dropped, so the next read loads it again.
                        await _cachingService.InvalidateAsync(CacheKey.Subscriptions);
                    });
            _certificateGotRemovedMessage = mvxMessenger.Subscribe<CertificateGotRemovedMessage>(
                    async m =>
                    {
                        await _cachingService.InvalidateAsync(CacheKey.Subscriptions);
                    });
            // Lets the caching service call back into this instance when it decides an entry must
            // be refreshed.
            _cachingService.RegisterUpdateTrigger(CacheServiceUpdateTrigger);
        }

#if UNBUILT // first DataService generation: calls APIs that do not exist (caching AquireOrRefreshValueAsync/Notify, disk and SubscriptionLocked members); built versions are in the other DataService files
        public async Task<IList<Subscription>> GetSubscriptionsAsync(bool refreshData = false)
        {
            Dalveno.Logger.LogVerbose("DataService: GetSubscriptions with refreshdata {0}", refreshData);
            // "GetSubscriptions" is the single cache entry shared by this method,
            // GetUnlockedSubscriptionsAsync, the certificate message handlers and
            // RemoveSubscriptionsAsync. The loader receives the owner passed in, which is cast
            // back to DataService.
            var subscriptions = (await _cachingService.AquireOrRefreshValueAsync("GetSubscriptions", this, x => ((DataService)x)._GetSubscriptionsAsync(refreshData)))?.ToList();
            return subscriptions;
        }

        public async Task<IList<Subscription>> GetUnlockedSubscriptionsAsync(bool refreshData = false)
        {
            Dalveno.Logger.LogVerbose("DataService: GetUnlockedSubscriptions with refreshdata {0}", refreshData);
            // Filtering happens on the returned copy, so the cached entry still holds locked
            // subscriptions for GetSubscriptionsAsync.
            var subscriptions = (await _cachingService.AquireOrRefreshValueAsync("GetSubscriptions", this, x => ((DataService)x)._GetSubscriptionsAsync(refreshData)))?.Where(s => !s.LockedWithNoCredentials).ToList();
            return subscriptions;
        }

        public async Task<IList<VirtualMachine>> GetVirtualMachinesAsync(string subscriptionId, string cloudServiceName, bool refreshData = false)
        {
            Dalveno.Logger.LogVerbose("DataService: GetVirtualMachines for {0}, {1}", subscriptionId, cloudServiceName);
            // For example, "sub1" and "svc" give the key "GetVirtualMachines(sub1,svc)". The
            // argument object lets listeners see which list changed.
            string key = String.Format("GetVirtualMachines({0},{1})", subscriptionId, cloudServiceName);
            var argumentsByName = new { SubscriptionId = subscriptionId, CloudServiceName = cloudServiceName };
            var vms = await _cachingService.AquireOrRefreshValueAsync(key, this, argumentsByName, x => ((DataService)x)._GetVirtualMachinesAsync(subscriptionId, cloudServiceName, refreshData));
            if (vms != null)
            {
                // Listeners are notified only when a list was actually obtained. A null result
                // raises no event.
                _cachingService.Notify(key, this, new EventArgumentsBase(argumentsByName));
            }
            return vms;
        }

        public async Task<VirtualMachine> GetVirtualMachineAsync(string subscriptionId, string cloudServiceName, string roleInstanceName,
          bool refreshData = false)
        {
            Dalveno.Logger.LogVerbose("DataService: GetVirtualMachines for {0}, {1}, {2}", subscriptionId, cloudServiceName, roleInstanceName);
            // The extra roleInstanceName keeps this key distinct from the list key built in
            // GetVirtualMachinesAsync.
            string key = String.Format("GetVirtualMachines({0},{1},{2})", subscriptionId, cloudServiceName, roleInstanceName);
            var virtualMachines = await _cachingService.AquireOrRefreshValueAsync(key, this, x => ((DataService)x)._GetVirtualMachineAsync(subscriptionId, cloudServiceName, roleInstanceName, refreshData));
            return virtualMachines;
        }

        public async Task<IList<Deployment>> GetDeploymentsAsync(string subscriptionId, string cloudServiceName, bool refreshData = false)
        {
            Dalveno.Logger.LogVerbose("DataService: GetDeployments for {0}, {1}", subscriptionId, cloudServiceName);
            // This key format must match the ones built in RemoveDeploymentFromCache and
            // RemoveVirtualMachinesFromCache. Otherwise those look up a different cache entry.
            string key = "GetDeployments(" + subscriptionId + "," + cloudServiceName + ")";
            var deployments = (await _cachingService.AquireOrRefreshValueAsync(key, this, x => ((DataService)x)._GetDeploymentsAsync(subscriptionId, cloudServiceName, refreshData)))?.ToList();
            return deployments;
        }

        public async Task<Deployment> GetDeploymentAsync(string subscriptionId, string cloudServiceName, string privateId,
          bool refreshData = false)
        {
            Dalveno.Logger.LogVerbose("DataService; GetDeployment for {0}, {1}, {2}", subscriptionId, cloudServiceName, privateId);
            string key = "GetDeployment(" + subscriptionId + "," + cloudServiceName + "," + privateId + ")";
            var deployment = await _cachingService.AquireOrRefreshValueAsync(key, this, x => ((DataService)x)._GetDeploymentAsync(subscriptionId, cloudServiceName, privateId, refreshData));
            return deployment;
        }

        public async Task SaveNewDescription(VirtualMachine virtualMachine)
        {
            await _localStorageProvider.SaveNewDescription(virtualMachine);
        }

        public async Task<VirtualMachineGrouping> LoadVirtualMachineGroupAttribute()
        {
            Dalveno.Logger.LogVerbose("DataService: GetGroups");
            var grouping = await _localStorageProvider.LoadVirtualMachineGroupAttribute();
            return grouping;
        }
#endif

        public Task SaveVirtualMachineGroupAttribute(VirtualMachineGrouping grouping)
        {
            Dalveno.Logger.LogVerbose("DataService: SaveVirtualMachineGroupAttribute {0}", grouping);
            _localStorageProvider.SaveVirtualMachineGroupAttribute(grouping);
            // Returns an already completed task. The save call is not awaited, so callers cannot
            // observe when it finishes or whether it fails.
            return Task.FromResult<Task>(null);
        }

#if UNBUILT // first DataService generation: calls APIs that do not exist (caching AquireOrRefreshValueAsync/Notify, disk and SubscriptionLocked members); built versions are in the other DataService files
        public async Task SaveVirtualMachineCustomGroupTag(string groupTag, params VirtualMachine[] instances)
        {
            Dalveno.Logger.LogVerbose("DataService: SaveVirtualMachineCustomGroupTag {0} to {1}", String.Join<VirtualMachine>(",", instances), groupTag);
            await _localStorageProvider.SaveVirtualMachineCustomGroupAttribute(groupTag, instances);
            // The message is published only after the tag has been stored.
            PublishVmsAddedToGroup(groupTag, instances);
        }
#endif

        private void PublishVmsAddedToGroup(string groupTag, IEnumerable<VirtualMachine> instances)
        {
            _mvxMessenger.Publish(new GroupUpdatedMessage(this, groupTag, instances, null));
        }

        private void PublishVmsRemoveFromGroup(ICollection<VirtualMachine> instances)
        {
            // An empty collection publishes nothing. VMs without a custom tag are ignored, and one
            // message is sent per distinct tag carrying that tag's VMs as the removed set.
            if (instances.Count <= 0) return;
            var vmsWithCustomGroupTags = from vm in instances where !String.IsNullOrEmpty(vm.CustomGroupTag) group vm by vm.CustomGroupTag;
            foreach (var group in vmsWithCustomGroupTags)
            {
                _mvxMessenger.Publish(new GroupUpdatedMessage(this, group.Key, null, group));
            }
        }

        public Task CreateGroup(string groupTag)
        {
            Dalveno.Logger.LogVerbose("DataService: CreateGroup {0}", groupTag);
            // The tag is trimmed, so " web " and "web" are stored as the same group. A null tag
            // throws here.
            _localStorageProvider.SaveCustomGroup(groupTag.Trim());
            return Task.FromResult<Task>(null);
        }

#if UNBUILT // first DataService generation: calls APIs that do not exist (caching AquireOrRefreshValueAsync/Notify, disk and SubscriptionLocked members); built versions are in the other DataService files
        public async Task RemoveFromGroup(params VirtualMachine[] instances)
        {
            await _localStorageProvider.RemoveVirtualMachinesFromGroups(instances);
        }

        public async Task DeleteCloudServicesAsync(params Deployment[] deployments)
        {
            Debug.WriteLine("DataService->DeleteCloudServicesAsync Task:{0}", Task.CurrentId);

            // The lock check covers all deployments before any delete starts. If one subscription
            // is locked, nothing is deleted.
            if (deployments.Any(d => d.SubscriptionLocked))
            {
                throw new SubscriptionLockedException();
            }

            await deployments.IterateAllInParallel(RepeatOnExceptionMaxTries, async (deployment, attemptId) =>
            {
                // The delete body runs only when attemptId is below RepeatOnExceptionMaxTries.
                // With the value 3, an attempt numbered 3 does nothing.
                if (attemptId < RepeatOnExceptionMaxTries)
                {
                    Debug.WriteLine("DataService->DeleteDeploymentsAsync Task:{0} attempt:{1}", Task.CurrentId, attemptId);
                    await _dataProvider.DeleteCloudServiceAsync(deployment.SubscriptionId, deployment.CloudServiceName);
                    await RemoveDeploymentFromCache(deployment.SubscriptionId, deployment.CloudServiceName);
                }
            });

        }

        private async Task RemoveDeploymentFromCache(string subscriptionId, string cloudServiceName)
        {
            // Same key format as GetDeploymentsAsync, for example "GetDeployments(sub1,svc)".
            string key = "GetDeployments(" + subscriptionId + "," + cloudServiceName + ")";
            var cached = (await _cachingService.GetCachedValueForCallerAsync<IEnumerable<Deployment>>(key, this)) as ICollection<Deployment>;
            if (cached != null && !cached.IsReadOnly)
            {
                foreach (var d in cached.Where(d => d.SubscriptionId == subscriptionId && d.CloudServiceName == cloudServiceName).ToList())
                {
                    cached.Remove(d);
                }
            }
        }

        public async Task DeleteVirtualMachineAsync(bool keepHarddisks, params VirtualMachine[] virtualMachines)
        {
            Debug.WriteLine("DataService->DeleteVirtualMachineAsync Task:{0}", Task.CurrentId);
            // As with deployments, one locked VM aborts the whole batch before any deletion.
            if (virtualMachines.Any(vm => vm.SubscriptionLocked))
            {
                Debug.WriteLine("At least one VM lies within a locked Subscription");
                throw new SubscriptionLockedException();
            }

            var virtualMachinesDeleted = await virtualMachines.IterateAllInParallel(RepeatOnExceptionMaxTries,
                async (virtualMachine, attemptId) =>
                {
                    Debug.WriteLine("DataService->DeleteDeploymentsAsync Task:{0} attempt:{1}", Task.CurrentId, attemptId);

                    try
                    {
                        lock (_deletedVMs)
                        {
                            // Each VM is keyed as "subscription.cloudservice.roleinstance", for
                            // example "sub1.svc.vm1". When that key is already recorded, the VM is
                            // skipped and false is returned. Nothing in this class ever removes
                            // entries, so a VM with the same three names is skipped for the whole
                            // lifetime of this service.
                            if (_deletedVMs.Contains(virtualMachine.SubscriptionId + "." + virtualMachine.CloudServiceName + "." + virtualMachine.RoleInstanceName))
                            {
                                return false;
                            }
                        }

                        // Stays false for VMs with AllowStandalone set. Only VMs without it are
                        // checked for removal of their whole deployment.
                        bool removeEntireDeployment = false;

                        // Check if we should remove entire deployment instead of single vm.
                        if (!virtualMachine.AllowStandalone)
                        {
                            Debug.WriteLine("Standalone instance - get deployment..");
                            // This is a standalone deployment (webrole or other) inside a cloudservice.
                            // In order for us to be able to delete this vm it must be part of a deployment.
                            // The only way to get this to work is to get the actual deployment object attached 
                            // to the instance.

                            var tempDeploymentCache = await GetDeploymentsForDeleteVirtualMachineAsync(null, virtualMachine);

                            // Test if we should remove entire deployment...
                            // This is the case if we are removing the only instance in a deployment OR 
                            // if we are removing an instance inside web/workerrole that is a member of the only deployment in the cloud service.
                            if (tempDeploymentCache.VirtualMachines.Count == 0 ||
                                (!tempDeploymentCache.VirtualMachines[0].AllowStandalone &&
                                 tempDeploymentCache.VirtualMachines.Count == 1))
                            {
                                // Remove entire deployment
                                removeEntireDeployment = true;
                            }
                        }

                        // Both delete helpers return true whenever they complete. A failure shows
                        // up as an exception, not as false.
                        bool deleteSucceded;
                        if (removeEntireDeployment)
                        {
                            Debug.WriteLine("Removing deployment: " + virtualMachine.SubscriptionId + "." + virtualMachine.CloudServiceName + "." + virtualMachine.PrivateId);

                            deleteSucceded = await DeleteDeploymentAsync(keepHarddisks, virtualMachine);
                            Debug.WriteLine("Deployment was removed..");
                        }
                        else
                        {
                            deleteSucceded = await DeleteVirtualMachineFromDeployment(keepHarddisks, virtualMachine);
                        }

                        // Make sure we don't try to delete this vm if we also operates on the vms collection containing duplicates.
                        lock (_deletedVMs)
                        {
                            // The key is recorded only after the delete call has returned without
                            // throwing. A failed attempt therefore leaves the VM eligible for the
                            // next attempt.
                            _deletedVMs.Add(virtualMachine.SubscriptionId + "." + virtualMachine.CloudServiceName + "." + virtualMachine.RoleInstanceName);
                        }
                        Debug.WriteLine("DataService->DeleteVirtualMachineAsync Task:{0} attempt:{1} Succeeded!", Task.CurrentId, attemptId);

                        // Remove from cache
                        await RemoveVirtualMachinesFromCache(new List<VirtualMachine> { virtualMachine });
                        return deleteSucceded;
                    }
                    catch (Exception ex)
                    {
                        // Only the attempt numbered RepeatOnExceptionMaxTries lets the exception
                        // escape. Earlier failures are swallowed and reported as false, so the
                        // caller sees a failed attempt rather than an exception.
                        if (attemptId.Equals(RepeatOnExceptionMaxTries))
                        {
                            throw ex;
                        }
                        return false;
                    }
                });

            Debug.WriteLine("DataService->DeleteVirtualMachineAsync Task:{0} Done", Task.CurrentId);
        }

        private async Task<Deployment> GetDeploymentsForDeleteVirtualMachineAsync(List<Deployment> tempDeploymentCache, VirtualMachine virtualMachine)
        {
            return await Task.FromResult(new Deployment { SubscriptionId = virtualMachine.SubscriptionId, CloudServiceName = virtualMachine.CloudServiceName });
        }

        private async Task<bool> DeleteVirtualMachineFromDeployment(bool keepHarddisks, VirtualMachine virtualMachine)
        {
            Debug.WriteLine("DataService->DeleteVirtualMachineFromDeployment Task:{0}", Task.CurrentId);
            // The data disk list is read before the VM delete call, so it holds the disks attached
            // while the VM still exists.
            var dataDisks = (await _dataProvider.GetDataDisksForVirtualMachineAsync(virtualMachine)).ToList();

            // The OS disk is only deleted for VMs not created from an image. The same flag is
            // passed to the delete call and checked again before the separate OS disk delete.
            var deleteOSDisk = !virtualMachine.IsVMFromImage;

            await _dataProvider.DeleteVirtualMachineAsync(virtualMachine, deleteOSDisk);
            Debug.WriteLine("deleteVirtualMachine");
            if (!keepHarddisks)
            {
                Debug.WriteLine("DataService->DeleteVirtualMachineFromDeployment Task:{0} Deleting Data disks!", Task.CurrentId);
                // Data disks are deleted only after the VM delete has returned, and only when
                // keepHarddisks is false.
                await dataDisks.ForEachAsync(async d => await _dataProvider.DeleteDataDiskAsync(d));

                //to ensure that the OS-Disk is not needed anymore
                if (deleteOSDisk)
                {
                    Debug.WriteLine("DataService->DeleteVirtualMachineFromDeployment Task:{0} Deleting OS disk!", Task.CurrentId);
                    await _dataProvider.DeleteOSDiskAsync(virtualMachine);
                }

            }
            Debug.WriteLine("okay, we're done");
            return true;
        }

        private async Task<bool> DeleteDeploymentAsync(bool keepHarddisks, VirtualMachine virtualMachine)
        {
            Debug.WriteLine("DataService->DeleteVirtualMachineDeploymentAsync Task:{0}", Task.CurrentId);

            // Only subscription, cloud service and PrivateId identify the deployment passed to the
            // provider.
            var deployment = new Deployment { SubscriptionId = virtualMachine.SubscriptionId, CloudServiceName = virtualMachine.CloudServiceName, PrivateId = virtualMachine.PrivateId };

            // The data disks are read before the deployment is deleted, so the list reflects the
            // disks that belonged to it.
            var dataDisks = (await _dataProvider.GetDataDisksForDeploymentAsync(deployment)).ToList();
            Debug.WriteLine("Got data disks for deployment");
            await _dataProvider.DeleteDeploymentAsync(deployment);
            Debug.WriteLine("Deployment deleted");
            if (!keepHarddisks)
            {
                // The OS disk delete is skipped when OsDiskName is empty.
                await virtualMachine.OsDiskName.IfNotEmptyAsync(async () =>
                {
                    await _dataProvider.DeleteOSDiskAsync(virtualMachine);
                    Debug.WriteLine("OS disk deleted");
                });
                await dataDisks.ForEachAsync(async d =>
                {
                    await _dataProvider.DeleteDataDiskAsync(d);
                    Debug.WriteLine("Data disk deleted");
                });
            }

            return true;
        }

        private async Task RemoveVirtualMachinesFromCache(IList<VirtualMachine> virtualMachines)
        {
            // The cache key is built from the first VM only, so every VM in the list must share
            // its subscription and cloud service. An empty list throws here. Callers in this class
            // pass a single VM.
            string key = "GetDeployments(" + virtualMachines.First().SubscriptionId + "," + virtualMachines.First().CloudServiceName + ")";
            (await _cachingService.GetCachedValueForCallerAsync<IEnumerable<Deployment>>(key, this))?.ToList().ForEach(d => d.VirtualMachines.RemoveAll(virtualMachines.Contains));
        }

        public async Task RemoveGroup(string groupTag, params VirtualMachine[] instances)
        {
            await _localStorageProvider.RemoveCustomGroup(groupTag, instances);
            // The message is published after storage removal. It uses each VM's current
            // CustomGroupTag, not groupTag.
            PublishVmsRemoveFromGroup(instances);
        }

        private async Task UpdateCachedInstances(params VirtualMachine[] instances)
        {
        }
#endif

        public Task<IList<string>> GetAllGroupsAsync()
        {
            Dalveno.Logger.LogVerbose("DataService: GetAllGroups");
            var groups = _localStorageProvider.LoadAllCustomGroupTags();
            return Task.FromResult<IList<string>>(groups);
        }

#if UNBUILT // first DataService generation: calls APIs that do not exist (caching AquireOrRefreshValueAsync/Notify, disk and SubscriptionLocked members); built versions are in the other DataService files
        public async Task RemoveSubscriptionsAsync(params Subscription[] subscriptions)
        {
            Debug.WriteLine("DataService->RemoveSubscriptionsAsync Task:{0} AmountToDelete:{1}", Task.CurrentId, subscriptions.Length);
            // Credentials are cleared for all subscriptions before any publish settings are
            // deleted.
            await subscriptions.ForEachAsync(s => _dataProvider.ClearCredentials(s.SubscriptionId));
            await subscriptions.ForEachAsync(_publishSettingsService.DeletePublishSettings);
            Debug.WriteLine("DataService->RemoveSubscriptionsAsync Task:{0} Success", Task.CurrentId, subscriptions.Length);
            // The whole cache is cleared, not just the subscription entry, because VM and
            // deployment entries are keyed by subscription id. The subscription list is then
            // loaded again so the next read does not start empty.
            _cachingService.ResetCache();
            await _cachingService.AquireOrRefreshValueAsync("GetSubscriptions", this, x => ((DataService)x)._GetSubscriptionsAsync());
            Debug.WriteLine("DataService->RemoveSubscriptionsAsync Task:{0} Done", Task.CurrentId);
        }

        private async Task<bool> ShouldStartDeploymentMessage(string deploymentName)
        {
            var isDeployment = SupportedDeployments.GetDeployment(deploymentName) != null;
            // The message is due only for a known deployment type whose disclaimer flag has not
            // been stored yet.
            var isDisclaimerViewed = await Dalveno.LocalStorageProvider.Exists(Constants.DeploymentsDisclaimerViewed);

            return isDeployment && !isDisclaimerViewed;
        }

        public async Task StartAsync(params VirtualMachine[] virtualMachines)
        {
            Debug.WriteLine("DataService->Start Task:{0}", Task.CurrentId);

            if (virtualMachines.Any(vm => vm.SubscriptionLocked))
            {
                throw new SubscriptionLockedException();
            }

            // Each VM start is awaited through ForEachAsync. The first exception stops the cache
            // update call that follows.
            await virtualMachines.ForEachAsync(async vm => await _dataProvider.StartVirtualMachineAsync(vm));
            await UpdateCachedInstances(virtualMachines);
        }

        public async Task StopAsync(params VirtualMachine[] virtualMachines)
        {
            Debug.WriteLine("DataService->Stop Task:{0}", Task.CurrentId);

            if (virtualMachines.Any(vm => vm.SubscriptionLocked))
            {
                throw new SubscriptionLockedException();
            }

            await virtualMachines.ForEachAsync(async vm => await _dataProvider.StopVirtualMachineAsync(vm));
            await UpdateCachedInstances(virtualMachines);
        }

        public async Task StartAsync(params Deployment[] deployments)
        {
            Debug.WriteLine("DataService->Start Task:{0}", Task.CurrentId);

            if (deployments.Any(d => d.SubscriptionLocked))
            {
                throw new SubscriptionLockedException();
            }

            await deployments.ForEachAsync(async deployment => await _dataProvider.StartDeploymentAsync(deployment));
            // The Starting state is set locally only after every provider start call has
            // completed. A failure leaves all states unchanged.
            deployments.ForEach(d => d.VirtualMachines.ForEach(vm => vm.VmState = VmState.Starting));
        }

        public async Task StopAsync(params Deployment[] deployments)
        {
            Debug.WriteLine("DataService->Stop Task:{0}", Task.CurrentId);

            if (deployments.Any(d => d.SubscriptionLocked))
            {
                throw new SubscriptionLockedException();
            }

            await deployments.ForEachAsync(async deployment => await _dataProvider.StopDeploymentAsync(deployment));
            // Same rule for Stopping: the state is applied only after all stop calls succeed.
            deployments.ForEach(d => d.VirtualMachines.ForEach(vm => vm.VmState = VmState.Stopping));
        }
#endif
    }
}
