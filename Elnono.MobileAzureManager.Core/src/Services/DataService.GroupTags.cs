/*
 * Saves virtual machine descriptions and custom group tags to local storage, keeps the cached
 * deployment and subscription data in step, and publishes messenger messages so other parts of the
 * app react to group changes and cloud service removals. Group tag changes follow a fixed order:
 * write each machine to local storage, refresh the cache, then publish. Deleting cloud services
 * calls the data provider once per deployment, prunes the cache for those that succeeded, waits,
 * and then reports every failure together.
 */
namespace Elnono.MobileAzureManager.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Elnono.AppFactory.Framework.Core;
    using Elnono.MobileAzureManager.Core.ErrorHandling;
    using Elnono.MobileAzureManager.Core.Messages;
    using Elnono.MobileAzureManager.Core.Models;

    public partial class DataService : IDataService
    {
        public async Task SaveNewDescription(VirtualMachine virtualMachine)
        {
            Dalveno.Logger.LogVerbose("DataService: SaveNewDescription");
            _localStorageProvider.SaveDescription(virtualMachine.UniqueKey, virtualMachine.Description);

            // The key joins subscription id and cloud service name; RemoveDeploymentFromCache
            // builds the same format, so the two must stay identical for invalidation to reach
            // this entry.
            var cacheKey = string.Format("Deployments_{0}_{1}",virtualMachine.SubsriptionId,virtualMachine.CloudServiceName);
            await _cachingService.UpdateValueBlockedAsync<VirtualMachine[]>(cacheKey, SyncVirtualMachinesInCache, new[] { virtualMachine });
        }


        public async Task<VirtualMachineGrouping> LoadVirtualMachineGroupAttribute()
        {
            Dalveno.Logger.LogVerbose("DataService: LoadVirtualMachineGroupAttribute");

            // The stored grouping is returned only when pro features are available; otherwise
            // Default is returned whatever local storage holds.
            var canUsePro = await _purchaseService.CanUseProFeaturesAsync();
            return canUsePro
                       ? _localStorageProvider.LoadVirtualMachineGroupAttribute()
                       : VirtualMachineGrouping.Default;
        }


        public async Task SaveVirtualMachineCustomGroupTag(string groupTag, params VirtualMachine[] instances)
        {
            Dalveno.Logger.LogVerbose("DataService: SaveVirtualMachineCustomGroupTag {0}", groupTag);
            // A null or empty array does nothing at all: no group is created and no message is
            // published.
            if (instances != null && instances.Length > 0)
            {
                // Trimming happens before the lookup, so " Web " matches an existing "Web" group
                // instead of creating a second one.
                groupTag = groupTag.Trim();
                // This is published while the instances still carry their previous tag, so
                // subscribers learn which group each machine is leaving.
                PublishVmsRemoveFromGroup(instances);

                var groups = await GetAllGroupsAsync();

                // The group is created when the list is null or has no exact, case-sensitive
                // match.
                if (groups == null || groups.All(gt => gt != groupTag))
                {
                    await CreateGroup(groupTag);
                }

                foreach (var instance in instances)
                {
                    instance.CustomGroupTag = groupTag;
                    _localStorageProvider.SaveCustomGroupTag(instance.UniqueKey, instance.CustomGroupTag);
                }

                await UpdateCachedInstances(instances);
                PublishVmsAddedToGroup(groupTag, instances);
            }
        }

        public async Task RemoveFromGroup(params VirtualMachine[] instances)
        {
            Dalveno.Logger.LogVerbose("DataService: RemoveFromGroup");
            // Clones keep the old tags, because the loop below clears them before the removal
            // message is published.
            var vmsBefore = instances.Select(i => i.Clone()).ToList();

            foreach (var instance in instances)
            {
                _localStorageProvider.RemoveCustomGroupTag(instance.UniqueKey);
                instance.CustomGroupTag = string.Empty;
            }

            await UpdateCachedInstances(instances);

            PublishVmsRemoveFromGroup(vmsBefore);
        }

        public async Task DeleteCloudServicesAsync(params Deployment[] deployments)
        {
            Dalveno.Logger.LogVerbose("DataService: DeleteCloudServicesAsync");

            var success = new List<Deployment>();
            var failed = new List<CloudService>();

            foreach (var deployment in deployments)
            {
                // Deletions run one at a time, and a false result does not stop the remaining
                // ones.
                var result = await _dataProvider.DeleteCloudServiceAsync(deployment.SubscriptionId, deployment.CloudServiceName);

                if (result)
                {
                    success.Add(deployment);
                    _mvxMessenger.Publish(new DeploymentRemovedMessage(this, deployment));
                }
                else
                {
                    // Failures are recorded as CloudService objects that carry only the
                    // subscription id and name the exception needs.
                    failed.Add(new CloudService(deployment.SubscriptionId)
                    {
                        Name = deployment.CloudServiceName
                    });
                }
            }

            // Now update the cached data with the successful removals - note - won't hit Azure again - hence 1.5s delay required
            foreach (var deployment in success)
            {
                // The message bus will clear up VMs that are no longer in the cache in their care takers
                await RemoveVirtualMachinesFromCache(deployment.Instances);

                await RemoveDeploymentFromCache(deployment.SubscriptionId, deployment.CloudServiceName);
            }

            Dalveno.Logger.LogVerbose("DataService: DeleteCloudServicesAsync - Waiting 1,5 seconds to give azure a chance to catch up...");
            // The delay runs even when every deletion failed.
            await Task.Delay(1500);

            // The exception comes only after successful deletions are removed from the cache, so
            // the caller's cached data is already current for those.
            if (failed.Any())
            {
                throw new CloudServiceDeleteFailedException(failed.ToArray());
            }
        }

        public async Task RemoveDeploymentFromCache(string subscriptionId, string cloudServiceName)
        {
            var oldSubscriptions = await GetSubscriptionsAsync(false);

            var filteredSubscriptions =
                from subscription in oldSubscriptions
                where !String.IsNullOrEmpty(subscription.Id) && subscription.Id == subscriptionId
                select subscription;

            foreach (var subscription in filteredSubscriptions)
            {
                // Only subscriptions with a non-empty matching id have the named cloud service
                // filtered out; the list is replaced, not edited in place.
                subscription.CloudServices = subscription.CloudServices.Where(c => c.Name != cloudServiceName).ToList();
            }

            // update caches
            await _cachingService.UpdateValueAsync("Subscriptions", oldSubscriptions);
            // The deployments entry is invalidated instead of updated, so the next read rebuilds
            // it.
            var cacheDeploymentsKey = string.Format("Deployments_{0}_{1}", subscriptionId, cloudServiceName);
            await _cachingService.InvalidateAsync(cacheDeploymentsKey);
        }
    }
}
