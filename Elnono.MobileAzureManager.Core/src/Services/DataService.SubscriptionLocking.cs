using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Services;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Providers;
using Cirrious.MvvmCross.Plugins.Messenger;
using Newtonsoft.Json.Linq;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using System.Threading;

namespace Elnono.MobileAzureManager.Core.Services
{
    public partial class DataService : IDataService
    {
#if UNBUILT // local-storage listing with a DisplayName, CachingKeys and _lastGetSubscriptions that do not exist; built GetSubscriptionsAsync is in DataService.CachedReads
        /// <summary>
        /// Get all subscriptions
        /// </summary>
        /// <param name="getAll">Get all informations if true, only loaded informations with full get after</param>
        /// <returns></returns>
        public async Task<IList<Subscription>> GetSubscriptionsAsync(bool getAll)
        {
            //Create semaphore
            var getSubscriptionsSemaphore = new SemaphoreSlim(0, 1);
            // Starting at zero and releasing once makes the semaphore a one-slot lock that guards
            // the list shared by the parallel tasks below.
            getSubscriptionsSemaphore.Release(1);
            var subscriptions1 = new List<Subscription>();
            var tasks = new List<Task>();
            var subscriptionIds = _localStorageProvider.GetSubscriptionIds();
            foreach (var id in subscriptionIds)
            {
                Task task;
                // StartNew with an async lambda returns a task of a task, so Unwrap is needed for
                // WhenAll to wait for the inner work rather than just its start.
                if (getAll)
                    task = Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            var subscription = await _dataProvider.GetSubscriptionAsync(id).ConfigureAwait(continueOnCapturedContext: false);
                            if (subscription != null)
                            {
                                subscription.LockedFromUsage = _localStorageProvider.IsSubscriptionLocked(subscription.Id);
                                var admin = _localStorageProvider.GetSubscriptionAdmin(subscription.Id);
                                // Stored admin is rewritten only when missing or different from
                                // the one just fetched.
                                if (admin == null || admin != subscription.Admin)
                                    await _localStorageProvider.AddSubscriptionAdmin(subscription.Id, subscription.Admin);
                                await AddToListTaskSafe(getSubscriptionsSemaphore, subscriptions1, subscription);
                            }
                        }
                        catch (Exception exc)
                        {
                            Dalveno.Logger.LogError(exc, "Error while getting subscription informations");
                            // A placeholder for this id is still added so the list keeps an entry
                            // for the failed subscription, then the exception is rethrown so
                            // WhenAll faults.
                            await AddToListTaskSafe(getSubscriptionsSemaphore, subscriptions1, GetEmptySubscription(id));
                            throw;
                        }
                    }).Unwrap();
                else
                    task = Task.Factory.StartNew(async () =>
                    {
                        // Fast path builds the subscription from local storage only, with no
                        // network call.
                        var subscription = new Subscription()
                        {
                            Id = id,
                            DisplayName = !string.IsNullOrWhiteSpace(_localStorageProvider.GetSubscriptionName(id)) ? _localStorageProvider.GetSubscriptionName(id) : "Microsoft.WindowsAzure.Subscription",
                            LockedFromUsage = _localStorageProvider.IsSubscriptionLocked(id),
                            Admin = _localStorageProvider.GetSubscriptionAdmin(id),
                        };
                        await AddToListTaskSafe(getSubscriptionsSemaphore, subscriptions1, subscription);
                    }).Unwrap();
                tasks.Add(task);
            }
            await Task.WhenAll(tasks);
            //Order
            var subscriptions = subscriptions1.OrderBy(s => s.DisplayName).ToList();
            await _cachingService.UpdateValueAsync(CachingKeys.Subscriptions, subscriptions);
            // Records when the list was last refreshed.
            _lastGetSubscriptions = new DateTimeOffset(DateTime.Now);
            return subscriptions;
        }
#endif

        /// <summary>
        /// Get cloud services
        /// </summary>
        /// <param name="sub1"></param>
        /// <returns></returns>
        public async Task<IList<CloudService>> GetCloudServicesAsync(Subscription sub1)
        {
            var cloudServices = await _dataProvider.GetCloudServicesListAsync(sub1.Id); // CloudServices
            // The fetched list is also attached to the subscription so callers holding it see the
            // cloud services.
            sub1.CloudServices = cloudServices;
            return cloudServices;  
        }

        /// <summary>
        /// Lock subscriptions from usage
        /// </summary>
        /// <param name="subscriptionIds"></param>
        /// <returns></returns>
        public async Task LockSubscriptionsAsync(params string[] subscriptionIds)
        {
            Dalveno.Logger.LogInformation("DataService: LockSubscriptionsAsync");
            await SetLockedFromUsageToSubscriptions(true, subscriptionIds);
        }

        /// <summary>
        /// Unlock subscriptions from usage
        /// </summary>
        /// <param name="subscriptionIds"></param>
        /// <returns></returns>
        public async Task UnlockSubscriptionsAsync(params string[] subscriptionIds)
        {
            Dalveno.Logger.LogInformation("DataService: UnlockSubscriptionsAsync");
            await SetLockedFromUsageToSubscriptions(false, subscriptionIds);
        }

        /// <summary>
        /// Get publish settings
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public async Task<string> GetPublishSettings(Uri uri)
        {
            return await _dataProvider.GetPublishSettings(uri);
        }

        /// <summary>
        /// Set locked from usage state to subscriptions
        /// </summary>
        /// <param name="lockedFromUsage"></param>
        /// <param name="subscriptionIds"></param>
        /// <returns></returns>
        private async Task SetLockedFromUsageToSubscriptions(bool lockedFromUsage, string[] subscriptionIds)
        {
            // Uses the local-only listing, since only lock state is changed here.
            var subscriptions = await GetSubscriptionsAsync(false);
            foreach (var subscriptionId in subscriptionIds)
            {
                var subscription = subscriptions.FirstOrDefault(s => s.Id == subscriptionId);
                if (subscription == null)
                    return;
                subscription.LockedFromUsage = lockedFromUsage;
                if (lockedFromUsage)
                {
                    // Storage is written only when its lock state differs from the requested one.
                    if (!_localStorageProvider.IsSubscriptionLocked(subscriptionId))
                        _localStorageProvider.LockSubscription(subscriptionId);
                }
                else if (_localStorageProvider.IsSubscriptionLocked(subscriptionId))
                {
                    _localStorageProvider.UnlockSubscription(subscriptionId);
                }
            }
            await _cachingService.UpdateValueAsync("Subscriptions", subscriptions);
        }

        /// <summary>
        /// Stop deployments
        /// </summary>
        /// <param name="deployments"></param>
        /// <returns></returns>
        public async Task StopAsync(params Deployment[] deployments)
        {
            // A null array is accepted and logged as zero deployments.
            Dalveno.Logger.LogInformation("DataService.StopAsync => Stopping {0} deployment(s)", deployments == null ? 0 : deployments.Length);
            if (deployments != null)
            {
                foreach (var deployment in deployments)
                {
                    // Instances already StoppedDeallocated are skipped. If none remain, the
                    // deployment status itself is set to Suspended, with up to 3 attempts.
                    var instances = deployment.Instances.Where(i => i.InstanceStatus != InstanceStatus.StoppedDeallocated).ToArray();
                    if (instances.Length > 0)
                        await StopAsync(instances);
                    else
                        await Invoker.InvokeRepeatOnException(_dataProvider.UpdateDeploymentStatus, deployment.SubscriptionId, deployment.CloudServiceName, deployment.Slot, DeploymentStatus.Suspended, RepeatOnExceptionMaxTries, RepeatOnExceptionPauseTime, RepeatOnExceptionEvaluationCallback);
                    // The cache key is per subscription and cloud service, for example
                    // "Deployments_abc_web" for subscription abc and service web.
                    var key = string.Format("Deployments_{0}_{1}", deployment.SubscriptionId, deployment.CloudServiceName);

                    // The deployment is marked Suspending and locked after the stop requests are
                    // issued, and the cache entry is updated through SyncDeploymentInCache.
                    deployment.Status = DeploymentStatus.Suspending;
                    deployment.Locked = true;
                    await _cachingService.UpdateValueBlockedAsync<Deployment>(key, SyncDeploymentInCache, deployment);
                }
            }
        }
    }
}
