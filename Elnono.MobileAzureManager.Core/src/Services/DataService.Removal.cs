/*
 * Removes custom groups, virtual machines and subscriptions from the stored and cached data, and
 * asks the user whether to restart a stopped deployment. Group and virtual machine removal both
 * hand the affected machines to RemoveFromGroup and announce the change through the messenger.
 * Virtual machine removal also rewrites the cached deployment lists, keyed by subscription id and
 * cloud service name, so the removed machines drop out of them. Subscription removal clears the
 * cached subscription list and deletes publish settings one subscription at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Messages;

namespace Elnono.MobileAzureManager.Core.Services
{
    public partial class DataService : IDataService
    {
        public async Task RemoveGroup(string groupTag, Models.VirtualMachine[] instances)
        {
            ILogger logger = Dalveno.Logger;
            logger.LogVerbose("DataService: RemoveGroup {0}", groupTag);

            // The group leaves local storage before its machines are detached, and the removal
            // message goes out only after both steps finish.
            _localStorageProvider.RemoveCustomGroup(groupTag);

            await RemoveFromGroup(instances);

            _mvxMessenger.Publish(new GroupRemovedMessage(this, groupTag));
        }

        public async Task RemoveVirtualMachinesFromCache(IList<Models.VirtualMachine> virtualMachines)
        {
            // A null or empty list returns at once, with no message and no cache access.
            if (virtualMachines != null && virtualMachines.Any())
            {
                _mvxMessenger.Publish(new VirtualMachineRemovedMessage(this,virtualMachines));
                await RemoveFromGroup(virtualMachines.ToArray());

                // Builds one entry per subscription with its distinct cloud service names, e.g.
                // machines in subscription A under services X, X and Y give A → [X, Y], which
                // yields the cache keys Deployments_A_X and Deployments_A_Y.
                var virtualMachinesBySubscription = virtualMachines.GroupBy(v => v.SubsriptionId).
                    Select(vg => new KeyValuePair<string, List<string>>(vg.Key, vg.Select(vgg => vgg.CloudServiceName).Distinct().ToList()));

                foreach (KeyValuePair<string, List<string>> subPair in virtualMachinesBySubscription)
                {
                    foreach (var serviceName in subPair.Value)
                    {
                        var cacheKey = string.Format("Deployments_{0}_{1}", subPair.Key, serviceName);
                        object cachedDeploymentsInCache = await _cachingService.GetValueAsync(cacheKey);
                        IList<Models.Deployment> cachedDeployments = cachedDeploymentsInCache as IList<Models.Deployment>;

                        // A missing entry, or a cached value of another type, is skipped rather
                        // than created.
                        if (cachedDeployments != null)
                        {
                            foreach (var deployment in cachedDeployments.Where(deployment => deployment.Instances != null))
                            {
                                // Keeps only the instances whose UniqueKey matches none of the
                                // removed machines; deployments with null Instances are left as
                                // they are.
                                deployment.Instances =
                                    deployment.Instances.Where(virtualMachine => virtualMachines.All(vm => vm.UniqueKey != virtualMachine.UniqueKey)).
                                        ToList();
                            }

                            // The same list object is written back after its deployments were
                            // changed in place.
                            await _cachingService.UpdateValueAsync(cacheKey, cachedDeployments);
                        }
                    }
                }
            }
        }

        private async Task UpdateCachedInstances(params Models.VirtualMachine[] instances)
        {
            foreach (var group in instances.GroupBy(i => new {i.SubsriptionId, i.CloudServiceName}))
            {
                // Uses the same key format as the removal path, one update per subscription and
                // cloud service pair, handing that pair's machines to SyncVirtualMachinesInCache.
                var cacheKey = string.Format("Deployments_{0}_{1}", group.Key.SubsriptionId, group.Key.CloudServiceName);
                await _cachingService.UpdateValueBlockedAsync(cacheKey, SyncVirtualMachinesInCache, group.ToList());
            }
        }

        public async Task RemoveSubscriptionsAsync(params Models.Subscription[] subscriptions)
        {
            ILogger logger = Dalveno.Logger;
            logger.LogVerbose("DataService: RemoveSubscriptionsAsync");

            for (var i = 0; i < subscriptions.Length; i++)
            {
                // Each removal starts a refresh of the subscriptions: the one of the previous removal ends first, and the
                // cached list goes, so the next refresh loads anew instead of joining or reusing a load from before.
                if (i > 0)
                    await GetSubscriptionsAsync(true);
                await _cachingService.InvalidateAsync(CacheKey.Subscriptions);
                await _publishSettingsService.RemovePublishSettingsAsync(subscriptions[i].Id);
            }
        }

        public async Task<bool> ConfirmDeploymentRestart(string deploymentName)
        {
            // Stays false unless the dialog callback runs with a true confirmation.
            var startDeployment = false;

            var confirmationText = string.Format(CoreStrings.UserMessage_StoppedDeploymentCantStartVMs_Message, deploymentName);
            var confirmTitle =  CoreStrings.UserMessage_StoppedDeploymentCantStartVMs_Title;
            var yes = CoreStrings.UserMessage_StoppedDeploymentCantStartVMs_Command_Yes;
            var no = CoreStrings.UserMessage_StoppedDeploymentCantStartVMs_Command_No;

            // The callback only records the choice and returns an already completed task.
            await Dalveno.MessageDialog.ShowConfirmDialogAsync(confirmTitle, confirmationText, yes, no, confirmation => { startDeployment = confirmation; return Task.FromResult((Task) null); });

            return startDeployment;
        }
    }
}
