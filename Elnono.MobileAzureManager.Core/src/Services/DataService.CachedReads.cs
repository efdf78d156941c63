/*
 * Serves subscription, deployment and virtual machine reads from a cache with a ten-minute age
 * limit, or one second when a refresh is requested, and builds missing entries through the caching
 * service. Subscriptions are cached under one key, and deployments under one key per subscription
 * and cloud service. Deployment reads first load the unlocked subscriptions, write each
 * subscription name onto the matching cached deployments and their instances, and then return
 * clones. The virtual machine and single-item lookups filter these results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Analytics;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Core.Services
{
    public partial class DataService : IDataService
    {
        public async Task<IList<Subscription>> GetSubscriptionsAsync(bool refreshData)
        {
            Dalveno.Logger.LogVerbose("DataService: GetSubscriptionsAsync => force update = {0}", refreshData);
            // The age limit given to the cache is 1 second when refreshData is true, otherwise
            // 10*60 = 600 seconds.
            var cachingTime = refreshData ? 1 : 10*60;
            var cachedTime = TimeSpan.FromSeconds(cachingTime);
            var cachedSubscriptions = await _cachingService.GetValueAsync("Subscriptions", cachedTime);
            // A null value means there is no usable cached list, so it is rebuilt through
            // CreateSubscriptionListAsync while the load duration is tracked.
            if (cachedSubscriptions == null)
            {
                var subscriptionTimeDictionnary = new Dictionary<string, string>();
                using (Dalveno.Tracker.TrackDuration("LoadSubscriptions", subscriptionTimeDictionnary))
                {
                    cachedSubscriptions = await
                        _cachingService.UpdateValueUnblockedAsync("Subscriptions", (Func<Task<object>>) CreateSubscriptionListAsync);
                    // The tracked figure counts only unlocked subscriptions, while the metrics
                    // below count all of them.
                    var subCount = ((IList<Subscription>) cachedSubscriptions).Count(s => !s.LockedFromUsage);
                    subscriptionTimeDictionnary.Add("Subscriptions", subCount.ToString());
                }
            }


            // The caller gets a new list holding a clone of each subscription rather than the
            // objects stored in the cache.
            List<Subscription> subs = ((IList<Subscription>) cachedSubscriptions).Select(s => s.Clone()).ToList();

            // The cloud service total counts a null CloudServices collection as zero.
            Dalveno.Tracker.TrackCount("Metrics", new Dictionary<string, int>() {
                {"Subscriptions", subs.Count},
                {"Cloud Services",subs.Sum(s => s.CloudServices == null ? 0 : s.CloudServices.Count)}}, false);

            return subs;
        }

        public async Task<IList<Subscription>> GetUnlockedSubscriptionsAsync(bool refreshData)
        {
            Dalveno.Logger.LogVerbose("DataService: GetUnlockedSubscriptionsAsync => refreshData = {0}", refreshData);
            var subscriptions = await GetSubscriptionsAsync(refreshData);

            return subscriptions.Where(s => !s.LockedFromUsage).ToList();
        }


        public async Task<IList<VirtualMachine>> GetVirtualMachinesAsync(string subscriptionId, string cloudServiceName, bool refreshData)
        {
            Dalveno.Logger.LogVerbose("DataService: GetVirtualMachinesAsync => refreshData = {0}", refreshData);
            var deployments = await GetDeploymentsAsync(subscriptionId, cloudServiceName, refreshData);

            var virtualMachines = new List<VirtualMachine>();
            // Flattens the instances of every deployment into one list, in deployment order.
            foreach (var deployment in deployments)
                virtualMachines.AddRange(deployment.Instances);

            return virtualMachines;
        }

        public async Task<VirtualMachine> GetVirtualMachineAsync(string subscriptionId, string cloudServiceName, string roleInstanceName, bool refreshData)
        {
            Dalveno.Logger.LogVerbose("DataService: GetVirtualMachineAsync");
            var virtualMachines = await GetVirtualMachinesAsync(subscriptionId, cloudServiceName, refreshData);

            // Uses an exact, case-sensitive match on the instance name and returns null when
            // nothing matches.
            return  virtualMachines.FirstOrDefault(vm => string.Equals(vm.RoleInstanceName, roleInstanceName));
        }

        public async Task<IList<Deployment>> GetDeploymentsAsync(string subscriptionId, string cloudServiceName, bool refreshData)
        {
            Dalveno.Logger.LogVerbose("DataService: GetDeploymentsAsync");
            // For example, subscription "abc" and service "web" give the key
            // "Deployments_abc_web".
            string deploymentKeyName = string.Format("Deployments_{0}_{1}", subscriptionId,
                cloudServiceName);
            var cachingTime = refreshData ? 1 : 10*60;
            var cachedTime = TimeSpan.FromSeconds(cachingTime);

            // Subscriptions are read without forcing a refresh, so the names applied below may
            // come from a list up to 600 seconds old.
            IList<Subscription> subscriptions = await GetUnlockedSubscriptionsAsync(false);

            var cachedDeployments = await _cachingService.GetValueAsync(deploymentKeyName, cachedTime);
            if (cachedDeployments == null)
                cachedDeployments = await _cachingService.UpdateValueUnblockedAsync(deploymentKeyName, CreateDeploymentsAsync, subscriptionId,
                    cloudServiceName);

            var cloudServices = (IList<Deployment>) cachedDeployments;
            foreach (var sub in subscriptions)
            {
                // Copies the loop variable for the Where lambda so that each filter compares
                // against the current subscription.
                var tempSub = sub;
                foreach (var cs in cloudServices.Where(res => res.SubscriptionId == tempSub.Id))
                {
                    // The names are written onto the cached objects themselves before cloning.
                    // Deployments that match no unlocked subscription keep whatever names they
                    // already had.
                    cs.SubscriptionName = sub.Name;
                    foreach (var vm in cs.Instances)
                    {
                        vm.SubscriptionName = sub.Name;
                    }
                }
            }

            return cloudServices.Select(s => s.Clone()).ToList();
        }

        public async Task<Deployment> GetDeploymentAsync(string subscriptionId, string cloudServiceName, string privateId, bool refreshData)
        {
            Dalveno.Logger.LogVerbose("DataService: GetDeploymentAsync");
            var deployments = await GetDeploymentsAsync(subscriptionId, cloudServiceName, refreshData);

            // Compares PrivatId exactly and returns null when no deployment matches.
            return deployments.FirstOrDefault(deployment => string.Equals(deployment.PrivatId, privateId));
        }
    }
}
