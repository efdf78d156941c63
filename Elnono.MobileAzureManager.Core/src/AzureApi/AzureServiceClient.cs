/*
 * Sends Azure management REST calls for web spaces and web sites and turns each reply into a typed
 * response object. Every public method gets a REST client from CreateRestClient, builds the REST
 * request from its request object, and passes both to AzureServiceClientHelper with a callback
 * that deserializes a reply body. The list calls use the continued-response helper with a merge
 * callback that gathers every page into one response. Single-site calls use the redirected helper
 * instead. REST clients are cached per certificate and shared by all calls on this instance,
 * guarded by a one-slot semaphore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Security;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.AzureApi.Messages;
using Elnono.MobileAzureManager.Core.RestApi;
using Elnono.MobileAzureManager.Core.Utils;

using Cirrious.CrossCore;

namespace Elnono.MobileAzureManager.Core.AzureApi
{
public class AzureServiceClient : IAzureServiceClient
{
    /// <summary>
    /// Holds one REST client per certificate, found by the equality ICertificate provides. Entries
    /// are only ever added here, so a client lives as long as this instance.
    /// </summary>
    private readonly Dictionary<ICertificate, IRestClient> _restClients;
    /// <summary>
    /// An initial count of 1 makes this an async lock. Without it, two concurrent calls with a new
    /// certificate could both miss the cache and both call Add, and the second Add would throw on
    /// the duplicate key.
    /// </summary>
    private readonly SemaphoreSlim _createRestClientSemaphore = new SemaphoreSlim(1);

    public AzureServiceClient()
    {
        _restClients = new Dictionary<ICertificate, IRestClient>();
    }

    public async Task<GetWebSpacesResponse> GetWebSpacesAsync(GetWebSpacesRequest request, CancellationToken cancelToken)
    {
        Dalveno.Logger.LogVerbose("AzureServiceClient.GetWebSpacesAsync");

        var restClient = await CreateRestClient(request);
        var restRequest = request.ToRestRequest();

        // DeserializeWebSpaces fills a response from each reply body, and MergeWebSpacesCallback
        // folds those responses together into the one returned.
        var azureResponse = await AzureServiceClientHelper.GetContinuedResponsesAsync<GetWebSpacesResponse>(restClient, restRequest, cancelToken, DeserializeWebSpaces, MergeWebSpacesCallback);

        return azureResponse;
    }

    private static void DeserializeWebSpaces(GetWebSpacesResponse azureResponse, RestResponse restResponse)
    {
        azureResponse.WebSpaces = AzureResponseHelper.Deserialize<WebSpaceDtoCollection>(restResponse.Content);
    }

    /// <summary>
    /// Appends one page of web spaces to the accumulated response, creating its collection first if
    /// absent. A null or empty page adds nothing, so pages of 3 and then 2 spaces give 5 in total.
    /// </summary>
    private static void MergeWebSpacesCallback(GetWebSpacesResponse sourceAzureResponse, GetWebSpacesResponse tempAzureResponse)
    {
        if (sourceAzureResponse.WebSpaces == null)
            sourceAzureResponse.WebSpaces = new WebSpaceDtoCollection();

        if (tempAzureResponse.WebSpaces != null && tempAzureResponse.WebSpaces.Count > 0)
            sourceAzureResponse.WebSpaces.AddRange(tempAzureResponse.WebSpaces);
    }

    public async Task<GetWebSiteResponse> GetWebSiteAsync(GetWebSiteRequest request)
    {
        Dalveno.Logger.LogVerbose("AzureServiceClient.GetWebSiteAsync");

        var restClient = await CreateRestClient(request);
        var restRequest = request.ToRestRequest();

        // CancellationToken.None is passed here, so unlike the other calls this one cannot be
        // cancelled by the caller.
        var azureResponse = await AzureServiceClientHelper.GetRedirectedContinuedResponseAsync<GetWebSiteResponse>(restClient, restRequest, CancellationToken.None, (getWebSiteResponse, restResponse) =>
        {
            getWebSiteResponse.WebSite = AzureResponseHelper.Deserialize<WebSiteDto>(restResponse.Content);
            // Stamps the requested subscription onto the deserialized site so the result records
            // which subscription it was fetched under.
            getWebSiteResponse.WebSite.SubscriptionId = request.SubscriptionId;
        });

        return azureResponse;
    }

    public async Task<GetWebSitesResponse> GetWebSitesAsync(GetWebSitesRequest request, CancellationToken cancelToken)
    {
        Dalveno.Logger.LogVerbose("AzureServiceClient.GetWebSitesAsync");

        var restClient = await CreateRestClient(request);
        var restRequest = request.ToRestRequest();

        var azureResponse = await AzureServiceClientHelper.GetContinuedResponsesAsync<GetWebSitesResponse>(restClient, restRequest, cancelToken, (azureResponse1, restResponse) =>
        {
            azureResponse1.WebSites = AzureResponseHelper.Deserialize<WebSiteDtoCollection>(restResponse.Content);
            // Every site in this page gets the request's subscription id before the page is
            // merged.
            azureResponse1.WebSites.ForEach(w => w.SubscriptionId = request.SubscriptionId);
        }, MergeWebSitesCallback);

        return azureResponse;
    }

    private static void MergeWebSitesCallback(GetWebSitesResponse sourceAzureResponse, GetWebSitesResponse tempAzureResponse)
    {
        if (sourceAzureResponse.WebSites == null)
            sourceAzureResponse.WebSites = new WebSiteDtoCollection();

        if (tempAzureResponse.WebSites != null && tempAzureResponse.WebSites.Any())
            sourceAzureResponse.WebSites.AddRange(tempAzureResponse.WebSites);
    }

    public async Task<StartWebSiteResponse> StartWebSiteAsync(StartWebSiteRequest request, CancellationToken cancelToken)
    {
        Dalveno.Logger.LogVerbose("AzureServiceClient.StartWebSiteAsync");

        var restClient = await CreateRestClient(request);
        var restRequest = request.ToRestRequest();

        var azureResponse = await AzureServiceClientHelper.GetRedirectedContinuedResponseAsync<StartWebSiteResponse>(restClient, restRequest, cancelToken, (startWebSiteResponse, restResponse) =>
        {
            startWebSiteResponse.WebSite = AzureResponseHelper.Deserialize<WebSiteDto>(restResponse.Content);
            startWebSiteResponse.WebSite.SubscriptionId = request.SubscriptionId;
        });

        return azureResponse;
    }

    public async Task<StopWebSiteResponse> StopWebSiteAsync(StopWebSiteRequest request, CancellationToken cancelToken)
    {
        Dalveno.Logger.LogVerbose("AzureServiceClient.StopWebSiteAsync");

        var restClient = await CreateRestClient(request);
        var restRequest = request.ToRestRequest();

        var azureResponse = await AzureServiceClientHelper.GetRedirectedContinuedResponseAsync<StopWebSiteResponse>(restClient, restRequest, cancelToken, (stopWebSiteResponse, restResponse) =>
        {
            stopWebSiteResponse.WebSite = AzureResponseHelper.Deserialize<WebSiteDto>(restResponse.Content);
            stopWebSiteResponse.WebSite.SubscriptionId = request.SubscriptionId;
        });

        return azureResponse;
    }

    public async Task<DeleteWebSiteResponse> DeleteWebSiteAsync(DeleteWebSiteRequest request, CancellationToken cancelToken)
    {
        Dalveno.Logger.LogVerbose("AzureServiceClient.DeleteWebSiteAsync");

        var restClient = await CreateRestClient(request);
        var restRequest = request.ToRestRequest();

        // A null callback means no reply body is deserialized, so the response holds only what the
        // helper itself sets.
        var azureResponse = await AzureServiceClientHelper.GetRedirectedContinuedResponseAsync<DeleteWebSiteResponse>(restClient, restRequest, cancelToken, null);

        return azureResponse;
    }

    private async Task<IRestClient> CreateRestClient(AzureServiceRequest request)
    {
        await _createRestClientSemaphore.WaitAsync();

        try
        {
            IRestClient restClient;
            if (!_restClients.TryGetValue(request.Certificate, out restClient))
            {
                Dalveno.Logger.LogVerbose(">>> creating new RestClient");
                restClient = Mvx.Resolve<IRestClient>();
                // The version header is added only when the client is first created; a cached
                // client keeps its default headers across calls.
                restClient.DefaultRequestHeaders.AddCustomHeader("x-ms-version", "2014-05-01");

                _restClients.Add(request.Certificate, restClient);
            }

            // Set on every call, including cache hits, so the client always carries the
            // certificate instance from the current request.
            restClient.ClientCertificate = request.Certificate;

            return restClient;
        }
        finally
        {
            // Released in finally so that a failure in Resolve or Add does not leave the semaphore
            // held and block every later call.
            _createRestClientSemaphore.Release();
        }
    }
}
}
