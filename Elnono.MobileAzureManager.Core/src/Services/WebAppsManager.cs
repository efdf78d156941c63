/*
 * Keeps the app's tree of Azure subscriptions, web spaces and web sites loaded and current, and
 * starts, stops or deletes sites one at a time or in batches. Loading fans out one task per
 * subscription and then one per web space, so web spaces must be loaded before web sites. Each
 * task returns an AzureError instead of throwing. WaitForTasksAndHandleErrorsAsync cancels a
 * shared token source when an error's severity matches a mask, then turns the gathered errors into
 * dialogs or a thrown AppException. Single-site calls set IsUpdating while the request runs, copy
 * the response into the model, and drop the site from its web space when Azure answers NotFound.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Analytics;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.AzureApi;
using Elnono.MobileAzureManager.Core.AzureApi.Messages;
using Elnono.MobileAzureManager.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Utils;
using System.Threading;
using System.Linq;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;

namespace Elnono.MobileAzureManager.Core.Services
{
    /// <summary>
    /// Data manager for web sites. It mutates the shared model objects (the WebSpaces and WebSites
    /// lists, IsUpdating) from concurrently running tasks, and publishes deletions through the
    /// Messenger inherited from BaseDataManager.
    /// </summary>
    public class WebAppsManager : BaseDataManager, IWebAppsManager
    {
        #region fields

		/// <summary>
		/// These keys name the timing scopes for the batch start, stop and delete operations and
		/// are passed to Tracker.TrackDuration by ExecuteOnEveryWebSiteAsync.
		/// </summary>
		const string DeleteWebSitesTrackingKey = "Deleting web sites";
		const string StartWebSitesTrackingKey = "Starting web sites";
		const string StopWebSitesTrackingKey = "Stopping web sites";

        /// <summary>
        /// Sends every Azure request made here, each signed with the owning subscription's
        /// certificate.
        /// </summary>
        private readonly IAzureServiceClient _azureServiceClient;
        /// <summary>
        /// Supplies the subscriptions that the loaders fill in, and confirms a site's subscription
        /// before a single start, stop or delete.
        /// </summary>
        private readonly ISubscriptionManager _subscriptionManager;

        #endregion

        #region ctor

        public WebAppsManager(IAzureServiceClient azureServiceClient, ISubscriptionManager subscriptionManager, Cirrious.MvvmCross.Plugins.Messenger.IMvxMessenger messenger)
            : base(messenger)
        {
            _azureServiceClient = azureServiceClient;
            _subscriptionManager = subscriptionManager;
        }

        #endregion

        #region load and refresh

        /// <summary>
        /// Returns every web site of the active subscriptions, loading through the cache so that
        /// only missing lists are fetched. A web space failure propagates unchanged. A web site
        /// failure is tolerated when at least one site was found: the user sees a dialog and gets
        /// the partial list.
        /// </summary>
        public async Task<IList<AzureWebSite>> GetWebSitesAsync()
        {
            Dalveno.Logger.LogVerbose("WebAppsManager.GetWebSitesAsync");

            var subscriptions = await _subscriptionManager.GetActiveSubscriptionsAsync();
            // Must run first: LoadWebSitesForSubscriptionAsync reads subscription.WebSpaces and
            // builds one task per web space.
            await LoadWebSpacesAsync(subscriptions, true);
            // Kept rather than thrown at once, so the sites that did load can still be collected
            // below.
            AppException loadException = null;
    	    try
            {
                await LoadWebSitesAsync(subscriptions, true);
    	    }
    	    catch(AppException ex)
    	    {
    	        loadException = ex;
    	    }

            var websites = new List<AzureWebSite>();
            // Flattens the tree in order: subscription, then web space, then site.
            subscriptions.ForEach(s => s.WebSpaces.ForEach(ws => ws.WebSites.ForEach(websites.Add)));

            // Example: the load threw, but 3 sites were collected, so the dialog is shown and
            // those 3 are returned. With 0 sites the exception is rethrown instead.
            if (loadException == null) 
                return websites;

            // Web Sites could not be loaded
            if (websites.Count <= 0)
                throw loadException;

            // At least some web sites were found
            await Dalveno.MessageDialog.ShowAsync(CoreStrings.UserMessage_WebApps_CouldNotLoadAll_Title, loadException.UserMessage);

            return websites;
        }

        /// <summary>
        /// Forces a reload of web spaces and web sites from Azure with the cache bypassed, timing
        /// the whole load and reporting the site and web space counts as metrics.
        /// </summary>
        public async Task UpdateWebSitesAsync()
        {
            Dalveno.Logger.LogVerbose("WebAppsManager.UpdateWebSitesAsync");

            var subscriptions = await _subscriptionManager.GetActiveSubscriptionsAsync();

            // Progress counter
            var dict = new Dictionary<string, string>();
            // Declared outside the using block so the counts are still available for TrackCount
            // after the duration scope is disposed.
            var webSitesCount = 0;
            var webSpacesCount = 0;

            // The dictionary is passed in empty; the "WebSites" entry is added before the block
            // ends, while the scope is still open.
            using (Dalveno.Tracker.TrackDuration("LoadWebSites", dict))
            {
                await LoadWebSpacesAsync(subscriptions, useCache: false);
                await LoadWebSitesAsync(subscriptions, useCache: false);

                // Count websites
                var subscribedWebSites = subscriptions.SelectMany(s => s.WebSpaces).ToArray();
                webSpacesCount = subscribedWebSites.Count();
                webSitesCount = subscribedWebSites.SelectMany(w => w.WebSites).Count();

                dict.Add("WebSites", webSitesCount.ToString());
            }

            // ReSharper disable RedundantArgumentName
            Dalveno.Tracker.TrackCount("Metrics", "WebSites", count: webSitesCount);
        	Dalveno.Tracker.TrackCount("Metrics", "WebSpaces", count: webSpacesCount);
        }

        /// <summary>
        /// Loads the web space lists, running one task per subscription at the same time. A null or
        /// empty subscription list does nothing. With useCache, subscriptions that already have a
        /// WebSpaces list are skipped.
        /// </summary>
        private async Task LoadWebSpacesAsync(IList<AzureSubscription> subscriptions, bool useCache)
        {
            Dalveno.Logger.LogVerbose("WebAppsManager.GetWebSitesAsync");

            if (subscriptions == null || subscriptions.Count == 0) 
                return;

            var tasks = new List<Task<AzureError>>(subscriptions.Count);
            // One source is shared by all subscription tasks, so an error flagged ThisRequestType
            // or AllRequests cancels the loads still running for every subscription.
            var cancelTokenSource = new CancellationTokenSource();

            foreach (var s in subscriptions)
            {
                // Only load if not cached
                if (!useCache || s.WebSpaces == null)
                {
                    tasks.Add(LoadWebSpacesForSubscriptionAsync(s, cancelTokenSource.Token, useCache));
                }
            }
            
            await WaitForTasksAndHandleErrorsAsync(tasks, cancelTokenSource, AzureErrorSeverity.ThisRequestType | AzureErrorSeverity.AllRequests);
        }

        /// <summary>
        /// Starts the web site load for every subscription concurrently. Task.WhenAll rethrows the
        /// first failure, which GetWebSitesAsync catches as an AppException.
        /// </summary>
        private async Task LoadWebSitesAsync(IList<AzureSubscription> subscriptions, bool useCache)
        {
            var cancelTokenSource = new CancellationTokenSource();
            var tasks = new List<Task>(subscriptions.Count);

            foreach (var s in subscriptions)
            {
                // Each subscription task receives the same outer source and cancels it when its
                // own load throws.
                tasks.Add(LoadWebSitesForSubscriptionAsync(s, cancelTokenSource, useCache));
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Loads the sites of each web space in one subscription concurrently. It requires
        /// subscription.WebSpaces to be non-null, so LoadWebSpacesAsync has to run before it.
        /// </summary>
        private async Task LoadWebSitesForSubscriptionAsync(AzureSubscription subscription, CancellationTokenSource subscriptionCancelTokenSource, bool useCache)
        {
            // This local source only spans this subscription's web spaces. The mask below cancels
            // them on ThisRequestType or ThisSubscription errors, leaving other subscriptions
            // running.
            var cancelTokenSource = new CancellationTokenSource();
            var tasks = new List<Task<AzureError>>(subscription.WebSpaces.Count);
            // A copy is needed because LoadWebSitesForWebSpaceAsync removes a web space from
            // subscription.WebSpaces when Azure reports it NotFound, which would break iteration
            // over the live list.
            var webSpaces = subscription.WebSpaces.ToArray(); // create cloned list to allow concurrency
            
            foreach (var ws in webSpaces)
            {
                // Only load if not cached
                if (!useCache || ws.WebSites == null)
                {
                    tasks.Add(LoadWebSitesForWebSpaceAsync(ws, cancelTokenSource.Token, useCache));
                }
            }

            try
            {
                await WaitForTasksAndHandleErrorsAsync(tasks, cancelTokenSource, AzureErrorSeverity.ThisRequestType | AzureErrorSeverity.ThisSubscription);
            }
            catch (System.Exception)
            {
                // Signals the outer source before rethrowing, so the failure is visible to whoever
                // shares that source.
                subscriptionCancelTokenSource.Cancel();
                throw;
            }
        }

        /// <summary>
        /// Waits for a group of request tasks that all share one token source. A continuation on
        /// each task inspects its result as soon as it finishes. A non-null AzureError whose
        /// severity IsSet against the mask cancels the source, so requests still honoring the token
        /// can stop early. After all tasks finish, the errors are passed to HandleErrorsAsync.
        /// </summary>
        private async Task WaitForTasksAndHandleErrorsAsync(List<Task<AzureError>> tasks, CancellationTokenSource cancelTokenSource, AzureErrorSeverity severitiesThatShouldRequestCancel)
        {
            // Observe failed tasks
            tasks.ForEach(task => task.ContinueWith(t =>
            {
                // A faulted task has no result to read; its exception surfaces instead through
                // Task.WhenAll below.
                if (t.IsFaulted)
                    return;

                AzureError error = t.Result;
                // A null error means the request succeeded.
                if (error == null)
                    return;

                Dalveno.Logger.LogInformation("Task failed.");

                // Critical error => cancel all in progress tasks
                if (IsSet(error.Severity, severitiesThatShouldRequestCancel))
                {
                    Dalveno.Logger.LogInformation(">> error is critical > canceling unfinished requests");
                    cancelTokenSource.Cancel();
                    return;
                }

                Dalveno.Logger.LogVerbose(">> error is not critical > continue");

            }, cancelTokenSource.Token));

            // Wait for tasks to complete & gather errors
            try
            {
                // ReSharper disable AccessToModifiedClosure
                var errors = await Task.WhenAll(tasks);
                await HandleErrorsAsync(errors);
            }
            catch (AppException)
            {
                // AppExceptions already carry a user message and pass through unchanged.
                throw;
            }
            catch (System.Exception ex)
            {
                // Any other exception, including a cancellation raised by a task that honored the
                // token, is logged, tracked and replaced with UnhandledException.
                Dalveno.Logger.LogError(ex, "Unhandled exception in task.");
                Dalveno.Tracker.TrackException(ex);
                throw new UnhandledException();
            }
        }

        /// <summary>
        /// Shows errors to the user one dialog at a time, skipping nulls and repeated messages, and
        /// throws the first error whose severity equals AllRequests exactly. Example: [null, A "x",
        /// B "x", C AllRequests "y"]: null is skipped, A shown, B skipped as a duplicate, C thrown.
        /// </summary>
        private async Task HandleErrorsAsync(AzureError[] errors)
        {
            var alreadyHandledMessages = new List<string>(errors.Length);

            foreach (var error in errors)
            {
                if (error == null)
                    continue;

                // Convert errors
                var ex = ConvertToAppException(error);

                // Do not handle the same exception more than once
                if (alreadyHandledMessages.Contains(ex.UserMessage))
                    continue;

                if (error.Severity == AzureErrorSeverity.AllRequests)
                {
                    throw ex;
                }

                // Notify user
                alreadyHandledMessages.Add(ex.UserMessage);
                await Dalveno.MessageDialog.ShowAsync(ex.UserMessage);
            }
        }
        
        /// <summary>
        /// Finds one site from its unique id. It parses out the subscription id and web space name,
        /// then fills in missing levels of the tree on demand with no cancellation and no cache. A
        /// missing subscription, web space or site throws DataException NotFound; an inactive
        /// subscription throws SubscriptionNotActiveException.
        /// </summary>
        public async Task<AzureWebSite> GetWebSiteAsync(string uniqueId)
        {
            Dalveno.Logger.LogVerbose("WebAppsManager.GetWebSiteAsync");

            var websiteDto = UniqueId.Parse<WebSiteDto>(uniqueId);
            
            // Load subscription
            var subscription = await _subscriptionManager.GetSubscriptionAsync(websiteDto.SubscriptionId);
            if (subscription == null)
            {
                Dalveno.Logger.LogInformation(">> Corresponding subscription was not found.");
                throw new DataException(DataFailure.NotFound);
            }

            if (!subscription.IsActive)
            {
                throw new SubscriptionNotActiveException(subscription);
            }

            // Load websapce
            if (subscription.WebSpaces == null)
            {
                // The loader creates the list before requesting, so WebSpaces is non-null
                // afterwards even when the request fails. Its AzureError result is not inspected
                // here.
                await LoadWebSpacesForSubscriptionAsync(subscription, CancellationToken.None, false);
            }

            var webSpace = subscription.WebSpaces.FirstOrDefault(space => space.Name == websiteDto.WebSpaceName);
            if (webSpace == null)
            {
                Dalveno.Logger.LogInformation(">> Corresponding web space was not found.");
                throw new DataException(DataFailure.NotFound);
            }

            // Load web sites for webspace
            if (webSpace.WebSites == null)
            {
                // If Azure reports this web space NotFound, the loader removes it and leaves
                // WebSites as a list, so the lookup below finds nothing and NotFound is thrown.
                await LoadWebSitesForWebSpaceAsync(webSpace, CancellationToken.None, false);
            }

            // Matched on the full unique id, not just the name, so same-named sites elsewhere
            // cannot match.
            var website = webSpace.WebSites.FirstOrDefault(w => w.UniqueId == uniqueId);
            if (website == null)
            {
                Dalveno.Logger.LogInformation(">> Web Site was not found.");
                throw new DataException(DataFailure.NotFound);
            }

            return website;
        }

        /// <summary>
        /// Refreshes one site from Azure. An error is shown in a dialog rather than thrown; on
        /// NotFound the site has already been removed from its web space.
        /// </summary>
        public async Task UpdateWebSiteAsync(AzureWebSite webSite)
        {
            Dalveno.Logger.LogVerbose("WebAppsManager.UpdateWebSiteAsync");

            var error = await ExecuteGetWebSiteRequestAsync(webSite);
            if (error != null)
            {
                var exception = ConvertToAppException(error);
                await Dalveno.MessageDialog.ShowAsync(exception.UserMessage);
            }
        }

        #endregion

        #region azure error handling

        /// <summary>
        /// Maps an AzureError to an AppException. NotFound gets a web-app-specific message and
        /// every other code is left to the base class; a null error yields null.
        /// </summary>
        protected override AppException ConvertToAppException(AzureError error)
        {
            Dalveno.Logger.LogVerbose("WebAppsManager.HandleAzureError");

            if (error == null)
                return null;

            // Azure Error has specific error code > create exception with appropriate message
            if (error.ErrorCode == AzureErrorCode.NotFound)
            {
                return new DataException(DataFailure.NotFound, CoreStrings.UserMessage_WebApps_DataNotFoundException_Message);
            }

            return base.ConvertToAppException(error);
        }

        #endregion

        #region azure api methods

        /// <summary>
        /// Sends a start request for one site. It uses the site's parent chain for certificate,
        /// subscription id and web space name. On success the site is updated from the response; on
        /// NotFound it is removed from the app. Callers treat a null return as success.
        /// </summary>
        private async Task<AzureError> ExecuteStartWebSiteRequestAsync(AzureWebSite webSite, CancellationToken token)
        {
            var subscription = webSite.WebSpace.Subscription;

            var request = new StartWebSiteRequest
            {
                Certificate = subscription.Certificate,
                SubscriptionId = subscription.Id,
                WebSpace = webSite.WebSpace.Name,
                WebSite = webSite.Name
            };

            try
            {
                // Update model
                webSite.IsUpdating = true;

                // Execute azure api method
                var response = await _azureServiceClient.StartWebSiteAsync(request, token);

                // Check response
                if (!response.HasError)
                {
                    // Updated web site
                    webSite.Update(response.WebSite);
                }
                else if (response.Error.ErrorCode == AzureErrorCode.NotFound)
                {
                    RemoveWebSiteFromApp(webSite);
                }
                return response.Error;
            }
            catch (AppException)
            {
                // Any exception other than AppException, including cancellation through the token,
                // is logged, tracked and rethrown as UnhandledException.
                throw;
            }
            catch (System.Exception ex)
            {
                Dalveno.Logger.LogError("Error starting wesbite.", ex);
                Dalveno.Tracker.TrackException(ex);
                throw new UnhandledException();
            }
            finally
            {
                // Update model
                webSite.IsUpdating = false;
            }
        }

        /// <summary>
        /// Starts one site after confirming its subscription id is still known. The request itself
        /// uses the subscription object already attached to the site. A failure is shown as a
        /// dialog rather than thrown.
        /// </summary>
        public async Task StartWebSiteAsync(AzureWebSite webSite)
        {
            Dalveno.Logger.LogVerbose("WebAppsManager.StartWebSite('{0}')", webSite.Name.ToPrivateData());

            // Load subscription
            var subscription = await _subscriptionManager.GetSubscriptionAsync(webSite.WebSpace.Subscription.Id);
            if (subscription == null)
            {
                Dalveno.Logger.LogInformation(">> Corresponding subscription was not found.");
                throw new DataException(DataFailure.NotFound);
            }

            var error = await ExecuteStartWebSiteRequestAsync(webSite, CancellationToken.None);
            if (error != null)
            {
                var exception = ConvertToAppException(error);
                await Dalveno.MessageDialog.ShowAsync(exception.UserMessage);
            }
        }

        /// <summary>
        /// Removes the site from its parent web space list and publishes an
        /// ItemAddedOrDeletedMessage with DeletedItem set, so subscribers of the messenger can drop
        /// it too.
        /// </summary>
        private void RemoveWebSiteFromApp(AzureWebSite webSite)
        {
            webSite.WebSpace.WebSites.Remove(webSite);
            Messenger.Publish(new ItemAddedOrDeletedMessage<AzureWebSite>(this) { DeletedItem = webSite });
        }

        // Enumerable version of StartWebSiteAsync
        public async Task StartWebSitesAsync(IEnumerable<AzureWebSite> webSites)
        {
            // All sites are started concurrently, and an error flagged ThisRequestType or
            // AllRequests cancels the rest.
            await ExecuteOnEveryWebSiteAsync(ExecuteStartWebSiteRequestAsync, webSites, StartWebSitesTrackingKey);
        }

        /// <summary>
        /// Same flow as the start request, with a stop request: success updates the site, NotFound
        /// removes it, other exceptions become UnhandledException, and IsUpdating is cleared in
        /// finally.
        /// </summary>
        private async Task<AzureError> ExecuteStopWebSiteRequestAsync(AzureWebSite webSite, CancellationToken cancelToken)
        {
            var subscription = webSite.WebSpace.Subscription;

            var request = new StopWebSiteRequest
            {
                Certificate = subscription.Certificate,
                SubscriptionId = subscription.Id,
                WebSpace = webSite.WebSpace.Name,
                WebSite = webSite.Name
            };

            try
            {
                // Update model
                webSite.IsUpdating = true;

                // Execute azure api method
                var response = await _azureServiceClient.StopWebSiteAsync(request, cancelToken);

                // Check response
                if (!response.HasError)
                {
                    // Updated web site
                    webSite.Update(response.WebSite);
                }
                else if (response.Error.ErrorCode == AzureErrorCode.NotFound)
                {
                    RemoveWebSiteFromApp(webSite);
                }

                return response.Error;
            }
            catch (AppException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                Dalveno.Logger.LogError("Error stopping wesbite.", ex);
                Dalveno.Tracker.TrackException(ex);
                throw new UnhandledException();
            }
            finally
            {
                // Update model
                webSite.IsUpdating = false;
            }
        }

        /// <summary>
        /// Stops one site after confirming its subscription; an error becomes a dialog, not an
        /// exception.
        /// </summary>
        public async Task StopWebSiteAsync(AzureWebSite webSite)
        {
            Dalveno.Logger.LogVerbose("WebAppsManager.StopWebSite('{0}')", webSite.Name.ToPrivateData());

            // Load subscription
            var subscription = await _subscriptionManager.GetSubscriptionAsync(webSite.WebSpace.Subscription.Id);
            if (subscription == null)
            {
                Dalveno.Logger.LogInformation(">> Corresponding subscription was not found.");
                throw new DataException(DataFailure.NotFound);
            }

            var error = await ExecuteStopWebSiteRequestAsync(webSite, CancellationToken.None);
            if (error != null)
            {
                var exception = ConvertToAppException(error);
                await Dalveno.MessageDialog.ShowAsync(exception.UserMessage);
            }
        }

        // Enumerable version of StopWebSiteAsync
        public async Task StopWebSitesAsync(IEnumerable<AzureWebSite> webSites)
        {
            await ExecuteOnEveryWebSiteAsync(ExecuteStopWebSiteRequestAsync, webSites, StopWebSitesTrackingKey);
        }

        /// <summary>
        /// Sends a delete request. Unlike start and stop, a NotFound also removes the site, since
        /// the site is gone either way. The NotFound error is still returned, so a single delete
        /// still shows the web apps not-found message.
        /// </summary>
        private async Task<AzureError> ExecuteDeleteWebSiteRequestAsync(AzureWebSite webSite, CancellationToken cancelToken)
        {
            var subscription = webSite.WebSpace.Subscription;

            var request = new DeleteWebSiteRequest
            {
                Certificate = subscription.Certificate,
                SubscriptionId = subscription.Id,
                WebSpaceName = webSite.WebSpace.Name,
                WebSiteName = webSite.Name
            };

            try
            {
                // Update model
                webSite.IsUpdating = true;

                // Execute azure api method
                var response = await _azureServiceClient.DeleteWebSiteAsync(request, cancelToken);

                // Check response
                if (!response.HasError || response.Error.ErrorCode == AzureErrorCode.NotFound)
                {
                    RemoveWebSiteFromApp(webSite);
                }

                return response.Error;
            }
            catch (AppException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                Dalveno.Logger.LogError("Error deleting wesbite.", ex);
                Dalveno.Tracker.TrackException(ex);
                throw new UnhandledException();
            }
            finally
            {
                // Update model
                webSite.IsUpdating = false;
            }
        }
        
        /// <summary>
        /// Deletes one site after confirming its subscription. Example: Azure answers NotFound, so
        /// the site is removed locally and ConvertToAppException yields the DataException with the
        /// web apps not-found message, which is then shown.
        /// </summary>
        public async Task DeleteWebSiteAsync(AzureWebSite webSite)
        {
            Dalveno.Logger.LogVerbose("WebAppsManager.DeleteWebSiteAsync('{0}')", webSite.Name.ToPrivateData());

            // Load subscription
            var subscription = await _subscriptionManager.GetSubscriptionAsync(webSite.WebSpace.Subscription.Id);
            if (subscription == null)
            {
                Dalveno.Logger.LogInformation(">> Corresponding subscription was not found.");
                throw new DataException(DataFailure.NotFound);
            }

            // Try to execute request
            var error = await ExecuteDeleteWebSiteRequestAsync(webSite, CancellationToken.None);
            if (error != null)
            {
                var exception = ConvertToAppException(error);
                await Dalveno.MessageDialog.ShowAsync(exception.UserMessage);
            }
        }

        /// <summary>
        /// Deletes all given sites concurrently under the delete timing scope.
        /// </summary>
        public async Task DeleteWebSitesAsync(IEnumerable<AzureWebSite> webSites)
        {
            await ExecuteOnEveryWebSiteAsync(ExecuteDeleteWebSiteRequestAsync, webSites, DeleteWebSitesTrackingKey);
        }
        
        /// <summary>
        /// Runs one per-site request for every site at once, all sharing one cancellation source,
        /// and keeps the duration scope open until every task and its error handling finish. An
        /// empty input creates no tasks, so Task.WhenAll completes immediately and no dialog is
        /// shown.
        /// </summary>
        private async Task ExecuteOnEveryWebSiteAsync(Func<AzureWebSite, CancellationToken, Task<AzureError>> executionMethod, IEnumerable<AzureWebSite> webSites, string trackingText)
        {
            // Materializes the sequence once so it is not enumerated again; an array is used as it
            // is.
            var websitesArray = webSites as AzureWebSite[] ?? webSites.ToArray();
            var tasks = new List<Task<AzureError>>(websitesArray.Count());
            var cancelTokenSource = new CancellationTokenSource();

            using (var timeLogger = Dalveno.Tracker.TrackDuration(trackingText))
            {
                foreach (var w in websitesArray)
                {
                    tasks.Add(executionMethod(w, cancelTokenSource.Token));
                }

                await WaitForTasksAndHandleErrorsAsync(tasks, cancelTokenSource, AzureErrorSeverity.ThisRequestType | AzureErrorSeverity.AllRequests);
            }
        }
        #endregion

        #region internal api methods

        /// <summary>
        /// Loads or refreshes one subscription's web spaces into subscription.WebSpaces, creating
        /// that list first if missing. The request closure and the converter, which wraps each dto
        /// with its parent subscription, are handed to the base GetAsync when caching and to
        /// UpdateAsync otherwise.
        /// </summary>
        private async Task<AzureError> LoadWebSpacesForSubscriptionAsync(AzureSubscription subscription, CancellationToken cancelToken, bool useCache)
        {
            Dalveno.Logger.LogInformation(">> loading webspaces for subscription '{0}'", subscription.Id.ToPrivateData());

            if (subscription.WebSpaces == null)
            {
                subscription.WebSpaces = new CacheList<AzureWebSpace>();
            }

            // Execute request
            // Create closure
            Func<Task<ItemsResponse<WebSpaceDto>>> getManyRequest
                = async () =>
                {
                    return await this.ExecuteGetWebSpacesRequestAsync(subscription, cancelToken);
                };

            // Create converter
            // ReSharper disable once RedundantAssignment
            Func<WebSpaceDto, Task<AzureWebSpace>> convert =
                dto =>
                {
                    // The converter does no I/O, so it returns a completed task.
                    return Task.FromResult(new AzureWebSpace(dto, subscription));
                };

            if (useCache)
            {
                return await GetAsync(subscription.WebSpaces, getManyRequest, convert);
            }

            try
            {
                // ReSharper disable once ImplicitlyCapturedClosure
                subscription.WebSpaces.ForEach(w => SetIsUpdatingAllElements(w.WebSites, true));

                Func<Task<ItemsResponse<WebSpaceDto>>> updateManyRequest
                    = async () =>
                    {
                        return await this.ExecuteGetWebSpacesRequestAsync(subscription, cancelToken);
                    };

                // ReSharper disable once ImplicitlyCapturedClosure
                var error = await UpdateAsync(subscription.WebSpaces, updateManyRequest, convert);

                // The flags are reset here only when an error comes back or an exception is
                // thrown.
                if (error != null)
                {
                    // ReSharper disable once ImplicitlyCapturedClosure
                    subscription.WebSpaces.ForEach(w => SetIsUpdatingAllElements(w.WebSites, false));
                }

                return error;
            }
            catch
            {
                // ReSharper disable once ImplicitlyCapturedClosure
                subscription.WebSpaces.ForEach(w => SetIsUpdatingAllElements(w.WebSites, false));
                throw;
            }
        }

        /// <summary>
        /// Loads or refreshes one web space's sites into webSpace.WebSites, creating that list
        /// first if missing. Each dto is turned into a site through WebSiteFactory, with the web
        /// space as its parent.
        /// </summary>
        private async Task<AzureError> LoadWebSitesForWebSpaceAsync(AzureWebSpace webSpace, CancellationToken token, bool useCache)
        {
            Dalveno.Logger.LogInformation(">> loading websites for webspace '{0}' of subscription '{1}'", webSpace.Name, webSpace.Subscription.Id.ToPrivateData());

            if (webSpace.WebSites == null)
            {
                webSpace.WebSites = new CacheList<AzureWebSite>();
            }

            AzureError error;
            if (useCache)
            {
                // Execute request
                // Create closure
                Func<Task<ItemsResponse<WebSiteDto>>> getManyRequest
                    = async () =>
                    {
                        return await this.ExecuteGetWebSitesRequestAsync(webSpace, token);
                    };

                // Create converter
                // ReSharper disable once RedundantAssignment
                Func<WebSiteDto, Task<AzureWebSite>> convert =
                    dto =>
                    {
                        return WebSiteFactory.CreateInstanceAsync(dto, webSpace);
                    };

                error = await GetAsync(webSpace.WebSites, getManyRequest, convert);

            }
            else
            {
                Func<Task<ItemsResponse<WebSiteDto>>> updateManyRequest
                    = async () =>
                    {
                        return await this.ExecuteGetWebSitesRequestAsync(webSpace, token);
                    };

                // Create converter
                // ReSharper disable once RedundantAssignment
                // ReSharper disable SuggestBaseTypeForParameter
                Func<WebSiteDto, Task<AzureWebSite>> convert =
                    dto =>
                    {
                        return WebSiteFactory.CreateInstanceAsync(dto, webSpace);
                    };

                error = await UpdateAsync(webSpace.WebSites, updateManyRequest, convert);
            }

            // webspace does not exist anymore
            if (error != null && error.ErrorCode == AzureErrorCode.NotFound)
            {
                webSpace.Subscription.WebSpaces.Remove(webSpace);
                this.Messenger.Publish(new ItemAddedOrDeletedMessage<AzureWebSpace>(this) { DeletedItem = webSpace });
                error = null;
            }

            return error;
        }

        /// <summary>
        /// Requests a subscription's web spaces and wraps the dtos and error into the ItemsResponse
        /// shape expected by GetAsync and UpdateAsync.
        /// </summary>
        private async Task<ItemsResponse<WebSpaceDto>> ExecuteGetWebSpacesRequestAsync(AzureSubscription subscription, CancellationToken cancelToken)
        {
            var request = new GetWebSpacesRequest
            {
                Certificate = subscription.Certificate,
                SubscriptionId = subscription.Id
            };

            var response = await _azureServiceClient.GetWebSpacesAsync(request, cancelToken);

            if (response.HasError)
            {
                // On error the subscription's web space list is replaced with a new empty list.
                subscription.WebSpaces = new CacheList<AzureWebSpace>();
                Dalveno.Logger.LogInformation("Error code '{0}' when loading web spaces for web subscription '{1}'.", response.Error.ErrorCode, subscription.Id.ToPrivateData());
            }
            else
            {
                // The count falls back to 0 when the response carries no web space list.
                Dalveno.Logger.LogInformation("Found {0} web spaces for subscription '{1}'.", response.WebSpaces != null ? response.WebSpaces.Count : 0, subscription.Id.ToPrivateData());
            }

            return new ItemsResponse<WebSpaceDto>(response.WebSpaces, response.Error);
        }

        /// <summary>
        /// Refreshes one site with no cancellation token and no exception conversion, so any
        /// exception from the client reaches the caller unchanged. IsUpdating is still cleared in
        /// finally.
        /// </summary>
        private async Task<AzureError> ExecuteGetWebSiteRequestAsync(AzureWebSite webSite)
        {
            try
            {
                // Update model
                webSite.IsUpdating = true;

                var request = new GetWebSiteRequest
                {
                    Certificate = webSite.WebSpace.Subscription.Certificate,
                    SubscriptionId = webSite.WebSpace.Subscription.Id,
                    WebSpaceName = webSite.WebSpace.Name,
                    WebSiteName = webSite.Name
                };

                var response = await _azureServiceClient.GetWebSiteAsync(request);

                if (!response.HasError)
                {
                    // Updated web site
                    webSite.Update(response.WebSite);
                }
                else if (response.Error.ErrorCode == AzureErrorCode.NotFound)
                {
                    RemoveWebSiteFromApp(webSite);
                }

                return response.Error;
            }
            finally
            {
                // Update model
                webSite.IsUpdating = false;
            }
        }

        /// <summary>
        /// Requests the sites of one web space and wraps the result as an ItemsResponse. On error
        /// the web space's site list is replaced with a new empty list.
        /// </summary>
        private async Task<ItemsResponse<WebSiteDto>> ExecuteGetWebSitesRequestAsync(AzureWebSpace webSpace, CancellationToken cancelToken)
        {
            var request = new GetWebSitesRequest
            {
                SubscriptionId = webSpace.Subscription.Id,
                WebSpace = webSpace.Name,
                Certificate = webSpace.Subscription.Certificate
            };

            var response = await _azureServiceClient.GetWebSitesAsync(request, cancelToken);

            if (response.HasError)
            {
                webSpace.WebSites = new CacheList<AzureWebSite>();
                Dalveno.Logger.LogInformation("Error code '{0}' when loading web sites for web space '{1}'.", response.Error.ErrorCode, webSpace.Name);
            }
            else
            {
                Dalveno.Logger.LogInformation("Found {0} web sites for web space '{1}'.", response.WebSites.Count, webSpace.Name);
            }
            return new ItemsResponse<WebSiteDto>(response.WebSites, response.Error);
        }
        #endregion
    }
}
