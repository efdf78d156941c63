using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Resources;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Elnono.MobileAzureManager.Core.Services
{
    public partial class DataService : IDataService
    {
        #region Fields

        internal static class CacheKey
        {
            public const string Subscriptions = "Subscriptions";
        }

        #endregion

        public async Task<object> CreateSubscriptionListAsync()
        {
            List<Subscription> subscriptions = new List<Subscription>();

            string[] subscriptionIds = _localStorageProvider.GetSubscriptionIds();
            if (subscriptionIds.Length > 0)
            {
                List<Task> fetchTasks = new List<Task>();
                List<string> fetchedIds = new List<string>();
                
                // A count of one lets only one task at a time change a shared list, since the
                // fetch tasks below add to the same lists in parallel.
                var subscriptionsLock = new SemaphoreSlim(1);

                for (int i = 0; i < subscriptionIds.Length; i++)
                {
                    var id = subscriptionIds[i];
                    // Locked subscriptions are never requested from the API; an empty subscription
                    // flagged as locked still goes into the list so it can be shown.
                    if (_localStorageProvider.IsSubscriptionLocked(id))
                    {
                        var subscription = GetEmptySubscription(id);
                        subscription.LockedFromUsage = true;
                        AddToListTaskSafe(subscriptionsLock, subscriptions, subscription);
                    }
                    else
                    {
                        // Each unlocked subscription is fetched from the cloud data provider on the
                        // thread pool.
                        var fetchTask = Task.Run(async () =>
                        {
                            var subscription = await _dataProvider.GetSubscriptionAsync(id);
                            AddToListTaskSafe(subscriptionsLock, subscriptions, subscription);
                       });

                        fetchTasks.Add(fetchTask);
                        // Ids are added in step with the tasks, so an index into one list matches
                        // the same index in the other when faults are handled below.
                        fetchedIds.Add(id);
                    }
                }

                // WhenAll rethrows only one of the failures, so it is ignored here and every task
                // is checked on its own afterwards.
                try
                {
                    await Task.WhenAll(fetchTasks);
                }
                catch (Exception)
                {
                }

                // Keys are the subscription id plus a suffix, so each kind of action is queued at
                // most once per subscription.
                Dictionary<string, Func<Task>> actions = new Dictionary<string, Func<Task>>();

                for (int i = 0; i < fetchTasks.Count; i++)
                {
                    var fetchTask = fetchTasks[i];
                    if (fetchTask.IsFaulted)
                    {
                       var id = fetchedIds[i];
                        await HandleCreateSubscriptionListTaskErrors(fetchTask, id, actions);
                    }
                }

                // Actions run one after another, only after every fetch has finished, so dialogs
                // appear one at a time instead of in the middle of loading.
                foreach (var action in actions)
                {
                    await action.Value();
                }

                List<Task> getCloudServicesTasks = new List<Task>();
                foreach (Subscription sub in subscriptions)
                {
                    // Only active subscriptions get their cloud services loaded; locked and failed
                    // ones keep their current status.
                    if (sub != null && sub.Status == SubscriptionStatus.Active)
                    {
                        var sub1 = sub;

                        var getCloudServicesTask = Task.Run(async () =>
                        {
                            // 60000 ms, so the checks below return early once 60 seconds have
                            // passed since this task started.
                            var getCloudServicesToken = new CancellationTokenSource(60000);

                            var result = await GetCloudServicesAsync(sub1);

                            if (getCloudServicesToken.Token.IsCancellationRequested) return;

                            // A null result leaves the subscription without services and marks its
                            // expiration status as unknown.
                            if(result == null)
                            {
                                sub1.Status = SubscriptionStatus.ExpirationStatusUnknown;
                                return;
                            }

#if UNBUILT // per-service detail reload: ICloudDataProvider has no single-cloud-service call, and the list call above already attaches the services
                            // The detail tasks are awaited below, so the list is returned once every swap is done and
                            // their failures reach the catch around the subscriptions' tasks.
                            var getCloudServiceDetailsTasks = new List<Task>();
                            foreach (CloudService cloudService in result)
                            {
                               
                                if (getCloudServicesToken.Token.IsCancellationRequested) return;

                                var getCloudServiceDetailsTask = Task.Run(async () =>
                                {
                                    var resultCloudServiceDetails = await _dataProvider.GetCloudServiceAsync(sub1.Id, cloudService.Name);
                                    if (getCloudServicesToken.Token.IsCancellationRequested) return;

                                    // The summary entry from the list call is swapped for the
                                    // detailed one, both under the semaphore.
                                    RemoveToListTaskSafe(subscriptionsLock, sub1.CloudServices, cloudService);

                                    AddToListTaskSafe(subscriptionsLock, sub1.CloudServices, resultCloudServiceDetails);

                                });
                                
                                getCloudServiceDetailsTasks.Add(getCloudServiceDetailsTask);

                            }
                            await Task.WhenAll(getCloudServiceDetailsTasks);
#endif
                        });

                        getCloudServicesTasks.Add(getCloudServicesTask);
                    }
                }

                if (getCloudServicesTasks.Count > 0)
                {
                    try
                    {
                        await Task.WhenAll(getCloudServicesTasks);
                    }
                    catch (Exception ex)
                    {
                        // A failure in one subscription's service load is logged and does not stop
                        // the result from being returned.
                        Dalveno.Logger.LogWarning(ex, "InvalidProgramException in CreateSubscriptionListAsync");
                    }
                }

                // Null entries are skipped here as well as in the returned list.
                var activeSubscriptions =
                    subscriptions.Where(s => s != null && s.Status == SubscriptionStatus.Active).ToList();
                if (activeSubscriptions.Any())
                {
                    _mvxMessenger.Publish(new ActiveSubscriptionFoundMessage(this, activeSubscriptions));
                }
                else
                {
                    _mvxMessenger.Publish(new NoActiveSubscriptionFoundMessage(this));
                }

                return subscriptions.Where(s => s != null).ToList();
            }

            // With no stored ids there is nothing to load, so listeners are told at once and an
            // empty list is returned.
            _mvxMessenger.Publish(new NoActiveSubscriptionFoundMessage(this));
            return subscriptions;
        }

#if UNBUILT // version built on SubscriptionFailure and AppException.Failure, which do not exist; built version in DataService.CacheSync
        private async Task HandleCreateSubscriptionListTaskErrors(Task fetchTask, string subscriptionId, 
            Dictionary<string, Func<Task>> errorActions)
        {
            // If an error action is already queued for this id, the task is not awaited again.
            if (!errorActions.ContainsKey(subscriptionId + "AppException"))
            {
                try
                {
                    // Awaiting a faulted task rethrows its stored exception, so the catch below
                    // can read its failure type; only AppException is handled here.
                    await fetchTask;
                }
                catch (AppException appException)
                {
                    if (!errorActions.ContainsKey(subscriptionId + "AppException"))
                        errorActions.Add(subscriptionId + "AppException",
                            () => HandleAppExceptionInRequest(appException));

                    // A forbidden certificate or token also queues an offer to delete the
                    // subscription, on top of the error message.
                    if (appException.Failure == SubscriptionFailure.ManagementCertificateForbidden ||
                        appException.Failure == SubscriptionFailure.TokenForbidden)
                    {
                        string subscriptionId1 = subscriptionId;
                        if (!errorActions.ContainsKey(subscriptionId + "forbiddentDelete"))
                            errorActions.Add(subscriptionId + "forbiddentDelete",
                                () => HandleForbiddenRequest(subscriptionId1));
                    }
                }
            }
        }
#endif

        private async Task HandleAppExceptionInRequest(AppException appException)
        {
            await Dalveno.MessageDialog.ShowAsync(appException.UserMessage);

            // The user sees the message first; after that, connection-type failures also publish a
            // no-connection message.
            var communicationException = appException as CommunicationException;
            if (communicationException != null)
            {
                switch (communicationException.Failure)
                {
                        //Kein Internet, Verbindungsabbruch, Server antwortet nicht
                        case CommunicationFailure.RequestFailed:
                        case CommunicationFailure.NoInternetAccess:
                        case CommunicationFailure.InvalidOperation:
                        _mvxMessenger.Publish(new NoConnectionMessage(typeof(DataService)));
                        break;
                }
            }
        }

        internal async Task HandleForbiddenRequest(string subscriptionId)
        {
            bool removeSubscription = false;
            // A null id returns before any dialog is shown.
            if (subscriptionId == null)
            {
                return;
            }

            string msg = string.Format(CoreStrings.UserMessage_HttpRequestForbiddenDelete_Message,
                _localStorageProvider.GetSubscriptionName(subscriptionId));

            await Dalveno.MessageDialog.ShowConfirmDialogAsync(
                CoreStrings.UserMessage_HttpRequestForbiddenDelete_Header,
                msg,
                Core.Resources.CoreStrings.Global_Delete,
                CoreStrings.UserMessage_HttpRequestForbiddenDelete_Command_No,
                b =>
                {
                    // The dialog reports the user's choice through this callback; the subscription
                    // is removed only after the dialog has returned.
                    removeSubscription = b;
                    return Task.FromResult<Task>(null);
                });

            if (removeSubscription)
            {
                // Only the Id is set, since this object exists just to name the subscription to
                // remove.
                await RemoveSubscriptionsAsync(new[] { new Subscription() { Id = subscriptionId } });
            }
        }

        private async Task<object> CreateDeploymentsAsync(string subscriptionId, string cloudServiceName)
        {
            var deployments = await _dataProvider.GetDeploymentsAsync(subscriptionId, cloudServiceName);
            // A null or empty result is returned unchanged.
            if (deployments != null && deployments.Count > 0)
            {
                foreach (Deployment deployment in deployments)
                {
                    // Each deployment's instance list is replaced by a new list holding only the
                    // instances that IsValidInstance accepts.
                    deployment.Instances =
                        deployment.Instances.Where(IsValidInstance).ToList();
                }
            }
            return deployments;
        }

        private bool IsValidInstance(VirtualMachine virtualMachine)
        {
            lock (_deletedVMs)
                return !_deletedVMs.Contains(virtualMachine.UniqueKey);
        }
    }
}
