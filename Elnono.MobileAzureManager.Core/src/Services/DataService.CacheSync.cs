using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Analytics;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Providers;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Utils;
using Cirrious.MvvmCross.Plugins.Messenger;
using System.Threading;

namespace Elnono.MobileAzureManager.Core.Services
{
    public partial class DataService : IDataService
    {
        #region Public methods and operators
        
#if UNBUILT // duplicates of DataService.SubscriptionLocking (GetPublishSettings reads a _publishSettingsRepository declared nowhere)
        public async Task LockSubscriptionsAsync(params string[] subscriptionIds)
        {
           await SetLockedFromUsageToSubscriptions(true, subscriptionIds);
        }

        public async Task UnlockSubscriptionsAsync(params string[] subscriptionIds)
        {
            await SetLockedFromUsageToSubscriptions(false, subscriptionIds);
        }

        public async Task<string> GetPublishSettings(Uri uri)
        {
            return await _publishSettingsRepository.GetPublishSettings(uri);
        }
#endif

        #endregion

        #region Private methods


        /// <summary>
        /// Only a CommunicationException whose Failure is NoInternet counts as worth repeating;
        /// every other exception, including other communication failures, is treated as final.
        /// </summary>
        private static readonly Func<Exception, bool> RepeatOnExceptionEvaluationCallback = (exception) => (exception is CommunicationException && (exception as CommunicationException).Failure == CommunicationFailure.NoInternet);
        /// <summary>
        /// A fixed five second pause is placed between repeats of an operation accepted by the
        /// callback above.
        /// </summary>
        private static readonly TimeSpan RepeatOnExceptionPauseTime = TimeSpan.FromSeconds(5);


#if UNBUILT // credential-set version (repositories and credential factory that do not exist); built version in DataService.SubscriptionLocking
        /// <summary>
        /// Runs one concurrent task per subscription id. The local lock flag is saved before
        /// anything is fetched, so the subscription itself stays marked even when no active copy
        /// can be loaded. An empty id array completes at once with nothing written.
        /// </summary>
        private async Task SetLockedFromUsageToSubscriptions(bool lockedFromUsage, params string[] subscriptionIds)
        {
            var tasks = subscriptionIds.Select(async (subscriptionId) =>
            {
                await _localStorageProvider.SetSubscriptionLockedAsync(subscriptionId, lockedFromUsage);

                // Each credential known for the subscription starts its own fetch. The results are
                // merged with SubscriptionComparer.Default, so one subscription seen through
                // several credentials can be combined.
                var task = _credentialFactory.GetCredentialsForSubscription(subscriptionId)
                    .Select(credential => GetSubscriptionAsync(subscriptionId, credential, false))
                    .WhenAll(SubscriptionComparer.Default);

                // Only an active, non-null result is used. Without one, the services and
                // deployments keep their previous lock state.
                Subscription subscription = await task.FirstOrDefaultAsync(s => s != null && s.Status == SubscriptionStatus.Active);
                if (subscription == null)
                    return;

                var cloudServices = subscription.CloudServices;
                if (cloudServices == null)
                    return;

                foreach (CloudService cloudService in cloudServices)
                {
                    // The cloud service flag is written before its deployments, and a service with
                    // no deployment list still gets its own flag.
                    await _localStorageProvider.SaveCloudServiceLockedFromUsageAsync(subscriptionId, cloudService.Name, lockedFromUsage);
                    var deployments = cloudService.Deployments;
                    if (deployments == null)
                        continue;

                    foreach (Deployment deployment in deployments)
                        await _localStorageProvider.SaveDeploymentLockedFromUsageAsync(subscriptionId, cloudService.Name, deployment.Id, lockedFromUsage);
                }
            });

            // Waits for every subscription task, so a failure in any of them reaches the caller.
            await tasks.WhenAll();
        }
#endif

        #region LoadSubscriptionsAsync

#if UNBUILT // empty placeholder; the built CreateSubscriptionListAsync is in DataService.CacheLoaders
        private async Task<object> CreateSubscriptionListAsync()
        {
            ITrackTime trackTime = Analytics.StartTime("DataService.CreateSubscriptionListAsync");
            return new List<Subscription>();
        }
#endif

        /// <summary>
        /// Turns a failed load into at most one pending message per error kind. The dictionary key
        /// removes duplicates, so many subscriptions that fail the same way show one message.
        /// Expects a faulted task, because task.Exception is read without a null check.
        /// </summary>
        private async Task HandleCreateSubscriptionListTaskErrors(Task task, string subscriptionId, Dictionary<string, Func<Task>> errorsToShow)
        {
            // show error and abort only once
            const string keyAuthenticationException = "AuthenticationException.ForbiddenRequest";
            const string keyOtherException = "OtherException";

            // check for authentication error
            var authenticationException = task.Exception.InnerExceptions.FirstOrDefault(ex => ex is AuthenticationException) as AuthenticationException;

            // A forbidden request takes priority over every other inner exception and ends
            // handling here. Its action shows a message and then deletes the stored publish
            // setting of the first subscription that hit it.
            if (authenticationException != null && authenticationException.Failure == AuthenticationFailure.ForbiddenRequest)
            {
                // handle authentication exception
                if (!errorsToShow.ContainsKey(keyAuthenticationException))
                    errorsToShow.Add(keyAuthenticationException, () => HandleForbiddenRequest(subscriptionId));
                return;
            }

            // handle any app exception
            var appException = task.Exception.InnerExceptions.FirstOrDefault(ex => ex is AppException) as AppException;

            if (appException != null)
            {
                string userMessage = appException.UserMessage;

                // App exceptions are grouped by their user message, so different messages each get
                // their own entry, and equal messages collapse into one.
                if (!errorsToShow.ContainsKey(userMessage))
                    errorsToShow.Add(userMessage, () => HandleAppExceptionInRequest(appException));
            }
            else
            {
                // handle all not declared exceptions
                foreach (Exception exception in task.Exception.InnerExceptions)
                    Dalveno.Logger.LogCritical(exception, "Unhandled error while loading subscription");

                // Every inner exception is logged. Only the first subscription with an undeclared
                // error gives its id to the shared generic message.
                if (!errorsToShow.ContainsKey(keyOtherException))
                {
                    string msg = String.Format(CoreStrings.UserMessage_SubscriptionLoadingFailed_Message, subscriptionId);
                    errorsToShow.Add(keyOtherException, () => HandleAppExceptionInRequest(new CommunicationException(CommunicationFailure.Unknown, msg)));
                }
            }
        }

        #region Old Code

        /// <summary>
        /// The semaphore serializes Add calls on a collection that is shared by concurrent tasks.
        /// Release runs in finally, so a throwing Add does not leave the semaphore held.
        /// </summary>
        private static void AddToListTaskSafe(SemaphoreSlim semaphore, ICollection<Subscription> subscriptions, Subscription sub)
        {
            try
            {
                semaphore.Wait();
                subscriptions.Add(sub);
            }
            finally
            {
                semaphore.Release();
            }
        }

#if UNBUILT // page-interaction versions (a _pageInteractionService declared nowhere); built versions in DataService.CacheLoaders
        private async Task HandleAppExceptionInRequest(AppException appException)
        {
            if (appException != null)
            {
                // Messages that come from publish settings are not shown here.
                if (appException.UserMessageOrigin != MessageOrigin.PublishSettings)
                {
                    _pageInteractionService.ShowMessage(new Message("Azure.ErrorTitle", appException.UserMessage, MessageType.Error, MessageOrigin.TaskRequest));
                }
            }
        }

        private async Task HandleForbiddenRequest(string subscriptionId)
        {
            _pageInteractionService.ShowMessage(new Message(CoreStrings.Azure_ErrorTitleText, CoreStrings.Azure_ErrorMessageForForbiddenRequest, MessageType.Error, MessageOrigin.TaskRequest));

            await _localStorageProvider.DeletePublishSetting(subscriptionId);
        }
#endif

        #endregion

        #endregion GetSubscriptionsAsync



        /// <summary>
        /// A placeholder with Unknown status and an empty service list, built from the stored name
        /// and admin, so the subscription can still be listed without server data.
        /// </summary>
        private Subscription GetEmptySubscription(string subscriptionId)
        {
            return new Subscription()
            {
                Id = subscriptionId, 
                Name = _localStorageProvider.GetSubscriptionName(subscriptionId), 
                Admin = _localStorageProvider.GetSubscriptionAdmin(subscriptionId), 
                Status = SubscriptionStatus.Unknown, 
                CloudServices = new List<CloudService>(), 
                LockedFromUsage = false
            };
        }

        #region LoadDeploymentsAsync

#if UNBUILT // repository/credential-set version (MemoryCache, CacheService, _deploymentRepository do not exist); built CreateDeploymentsAsync in DataService.CacheLoaders
        private async Task<object> CreateDeploymentsAsync(string subscriptionId, string cloudServiceName)
        {
            ITrackTime trackTime = Analytics.StartTime("DataService.LoadDeploymentsAsync");

            // load cloud service status
            IList<Deployment> deployments;

            string cacheKey = DataCacheKey.GetDeploymentsKey(subscriptionId, cloudServiceName);

            // Prefers the credential set of the subscription and falls back to the default set.
            // Only a set already present in MemoryCache is used. If neither set exists, a handled
            // DataInconsistencyException is thrown.
            string credentialSet =
                new[] {new CredentialSet(subscriptionId, null), CredentialSet.DefaultCredentialSet}.Select(
                    c => c.ToCredentialSetName()).FirstOrDefault(c => MemoryCache.Exists(c));

            if (credentialSet.IsNullOrEmpty())
                throw new DataInconsistencyException("No common credential found") {IsHandled = true};

            // Takes the lock per credential set, with a ten second timeout. Loads under the same
            // set never interleave their reads and writes of that cache.
            using (
                var memoryLock =
                    await
                        MemoryLocker.Instance.LockAsync(credentialSet, TimeSpan.FromMilliseconds(10000),
                            CancellationToken.None))
            {
                IEnumerable<VirtualMachine> virtualMachines =
                    await
                        _deploymentRepository.GetVirtualMachines(CancellationToken.None, subscriptionId, cloudServiceName,
                            credentialSet);

                var cache = await CacheService.GetCacheAsync<IList<Deployment>>(credentialSet);
                // Looks for a cached deployment list marked partial for this cloud service. When
                // there is none, the list is rebuilt from the machines.
                deployments = cache != null
                    ? cache.Where(
                        t =>
                            t.Get<string>(CacheMetadataKey.CloudServiceName) == cloudServiceName &&
                            t.Get<bool>(CacheMetadataKey.IsPartial))
                        .Select(t => t.Value)
                        .FirstOrDefault()
                    : null;
                // The machines are materialized once, so the repeated lookups below run over a
                // single list.
                var virtualMachinesL = virtualMachines.ToList();
                if (deployments == null)
                {
                    // Groups machines by deployment id and reuses the Deployment of the first
                    // machine in each group. All machines of that id become its Instances. For
                    // example, three machines over two deployment ids give two deployments holding
                    // two and one instances.
                    deployments =
                        virtualMachines.GroupBy(deployment => deployment.Deployment.Id)
                            .Select(
                                vg =>
                                    new KeyValuePair<string, List<string>>(vg.Key,
                                        vg.Select(vgg => vgg.Deployment.CloudService.Name).Distinct().ToList()))
                            .Select(keyValuePair =>
                            {
                                var one = virtualMachinesL.FirstOrDefault(vm => vm.Deployment.Id == keyValuePair.Key);
                                var deployment = one.Deployment;

                                deployment.Instances =
                                    virtualMachinesL.Where(vm => vm.Deployment.Id == keyValuePair.Key).ToList();

                                return deployment;
                            }).ToList();
                }
                else if (virtualMachinesL.Any())
                {
                    // Only the cached deployment whose id matches the first loaded machine is
                    // touched. Each clone keeps ImageOs and CloudServiceProduct from that
                    // deployment's existing first instance, so that deployment must already hold
                    // at least one instance.
                    foreach (var update in (from deployment in deployments.ToList()
                        where deployment.Id == virtualMachines.First().Deployment.Id
                        from vm in virtualMachines
                        select new
                        {
                            Deployment = deployment,
                            CloneVm = new VirtualMachine(vm)
                            {
                                Deployment = deployment,
                                ImageOs = deployment.Instances.First().ImageOs,
                                CloudServiceProduct = deployment.Instances.First().CloudServiceProduct,
                            }
                        }).ToList().GroupBy(u => u.Deployment))
                    {
                        update.Key.Instances = update.Select(u => u.CloneVm).ToList();
                    }
                }
            }


            return deployments.ToList();
        }
#endif

        /// <summary>
        /// Runs when a cache entry changes. Entries whose key does not start with "Deployments_",
        /// and values that are not deployment lists, pass through unchanged. Throws on a null key.
        /// </summary>
        Task<object> CacheServiceUpdateTrigger(string cacheKey, object oldValue, object newValue)
        {
            Dalveno.Logger.LogVerbose("DataService.CacheServiceUpdateTrigger => START");

            if (cacheKey == null)
                throw new ArgumentNullException("cacheKey");

            if (!cacheKey.StartsWith("Deployments_"))
                return Task.FromResult(newValue);

            Dalveno.Logger.LogVerbose("DataService.CacheServiceUpdateTrigger => Change deployment status");

            var deployments = newValue as IList<Deployment>;
            if (deployments == null)
                return Task.FromResult(newValue);

            var oldDeployments = oldValue as IList<Deployment>;

            string[] userCustomGroupTags = _localStorageProvider.LoadAllCustomGroupTags();

            // New values win, except where the check methods decide that an old status should be
            // kept. Local description and group data are then applied on top of the result.
            foreach (Deployment deployment in deployments)
            {
                Dalveno.Logger.LogVerbose("DataService.CacheServiceUpdateTrigger => updating deployment '{0}'", deployment.Name.ToPrivateData());
                if (deployment.Instances == null)
                {
                    Dalveno.Logger.LogVerbose("DataService.CacheServiceUpdateTrigger => no instances available (new).");
                    continue;
                }

                foreach (VirtualMachine newVm in deployment.Instances)
                {
                    Dalveno.Logger.LogVerbose("DataService.CacheServiceUpdateTrigger => updating instance.");

                    // ckeck if new virtual machine is in progress
                    if (oldDeployments != null)
                    {
                    foreach (Deployment oldDeployment in oldDeployments)
                        {
                            if (oldDeployment.Instances == null)
                            {
                                Dalveno.Logger.LogVerbose("DataService.CacheServiceUpdateTrigger => no instances available (old).");
                                continue;
                            }
                            IList<VirtualMachine> oldInstances = oldDeployment.Instances;
                            // Matches machines across the old and new lists by UniqueKey. The
                            // search stops at the first old deployment that contains the machine.
                            VirtualMachine oldVm = oldInstances.FirstOrDefault(tmp => string.Equals(tmp.UniqueKey, newVm.UniqueKey));

                            // ckeck if new virtual machine is in progress
                            if (oldVm != null)
                            {
                                // When the check says the status update is to be ignored, power
                                // status, instance status and group tag are carried over from the
                                // old machine.
                                if (VirtualMachine.CheckForIgnoreStatusUpdate(newVm, oldVm))
                                {
                                Dalveno.Logger.LogVerbose("DataService.CacheServiceUpdateTrigger => updating primary properties of instance.");
                                    newVm.PowerStatus = oldVm.PowerStatus;
                                    newVm.InstanceStatus = oldVm.InstanceStatus;
                                    newVm.CustomGroupTag = oldVm.CustomGroupTag;
                                }
                                break;
                            }
                        }
                    }
                    Dalveno.Logger.LogVerbose("DataService.CacheServiceUpdateTrigger => Updating extended properties of instance");
                    newVm.Description = _localStorageProvider.LoadDescription(newVm.UniqueKey);
                    Dalveno.Logger.LogVerbose("DataService.CacheServiceUpdateTrigger => evaluating group membership.");
                    string customGroupTag = _localStorageProvider.LoadCustomGroupTagForVirtualMachine(newVm.UniqueKey);
                    // Overrides any group tag copied from the old machine. A stored tag is kept
                    // only when it is empty or still among the user's tags. Otherwise it is
                    // removed from storage and cleared, because the group was deleted.
                    if (string.IsNullOrEmpty(customGroupTag) || (userCustomGroupTags != null && userCustomGroupTags.Contains(customGroupTag)))
                    {
                        // virtual machine has no group assigned or assigned group still exists
                        newVm.CustomGroupTag = customGroupTag;
                    }
                    else
                    {
                        // remove group assignment because assigned group was deleted
                        _localStorageProvider.RemoveCustomGroupTag(newVm.UniqueKey);
                        newVm.CustomGroupTag = String.Empty;
                    }
                }
                if (oldDeployments == null)
                    continue;

                foreach (Deployment oldDeployment in oldDeployments)
                {
                    Dalveno.Logger.LogVerbose("DataService.CacheServiceUpdateTrigger => Updating deployment status.");
                    // Deployments are matched on PrivatId, as in SyncDeploymentInCache.
                    if (oldDeployment.PrivatId == deployment.PrivatId)
                    {
                        if (Deployment.CheckForIgnoreStatusUpdate(deployment, oldDeployment))
                        {
                        deployment.Status = oldDeployment.Status;
                        }
                        break;
                    }
                }
            }
            Dalveno.Logger.LogVerbose("DataService.CacheServiceUpdateTrigger => END");
            return Task.FromResult((object)deployments);
        }

        
        /// <summary>
        /// Copies status, description, group and price onto the cached machines with the same
        /// UniqueKey, and returns the same list object. Machines not found in the cache are
        /// ignored.
        /// </summary>
        private Task<object> SyncVirtualMachinesInCache(object oldValue, IList<VirtualMachine> virtualMachines)
        {
            var deployments = oldValue as IList<Deployment>;

            foreach (VirtualMachine virtualMachine in virtualMachines)
            {
                if (deployments != null)
                    foreach (Deployment deployment in deployments)
                    {
                        IList<VirtualMachine> instances = deployment.Instances;
                        if (instances == null)
                            continue;
                        var item = instances.FirstOrDefault(r => string.Equals(r.UniqueKey, virtualMachine.UniqueKey));
                        if (item != null)
                        {
                            // Equality is taken before the copy. Afterwards the two would compare
                            // equal, and no message would be sent.
                            bool updated = !item.Equals(virtualMachine);
                            
                            item.PowerStatus = virtualMachine.PowerStatus;
                            item.InstanceStatus = virtualMachine.InstanceStatus;
                            item.Description = virtualMachine.Description;
                            item.CustomGroupTag = virtualMachine.CustomGroupTag;
                            item.Price = virtualMachine.Price;

                            if (updated)
                                // send notification about updated virtual machine
                                _mvxMessenger.Publish(new VirtualMachineUpdatedMessage(this, virtualMachine));
                            break;
                        }
                    }
            }

            return Task.FromResult(oldValue);
        }

        /// <summary>
        /// Updates every cached deployment with the same PrivatId in place, and returns the same list.
        /// </summary>
        private static Task<object> SyncDeploymentInCache(object oldValue, Deployment deployment)
        {
            var deployments = oldValue as IList<Deployment>;

            foreach (var item in deployments.Where(d => deployment.PrivatId == d.PrivatId))
            {
                item.Status = deployment.Status;
                item.Locked = deployment.Locked;
                item.Price = deployment.Price;
            }

            return Task.FromResult(oldValue);
        }


        #endregion LoadDeploymentsAsync

        #endregion
    }
}
