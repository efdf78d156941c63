using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using static Elnono.AppFactory.Framework.Core.Dalveno;
using Elnono.MobileAzureManager.Core.AzureApi;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.AzureApi.Messages;
using Elnono.MobileAzureManager.Core.RestApi;

namespace Elnono.MobileAzureManager.Core.AzureApi
{
    /// <summary>
    /// Provides azure service client related helper methods.
    /// </summary>
    public static class AzureServiceClientHelper
    {
        #region Constants

        /// <summary>
        /// Http custom header 'x-ms-continuation-token'.
        /// </summary>
        private const string HttpHeaderContinuationToken = "x-ms-continuation-token";

        #endregion

        /// <summary>
        /// Serializes use of the continuation token header on shared clients.
        /// </summary>
        private static readonly SemaphoreSlim ContinuationHeaderLock = new SemaphoreSlim(1, 1);

        #region Methods

        /// <summary>
        /// Gets the continued Azure Service responses.
        /// </summary>
        /// <typeparam name="TAzureServiceResponse">Azure service response message as the result of the async(!) request.</typeparam>
        /// <param name="restClient">REST client.</param>
        /// <param name="restRequest">REST request.</param>
        /// <param name="cancelToken">Cancel token.</param>
        /// <param name="restResponseCallback">Invoked for each successfull REST response. (Optional)</param>
        /// <param name="mergeCallback">Merge callback. (Optional)</param>
        /// <returns>Returns the complete response.</returns>
        public static async Task<TAzureServiceResponse> GetContinuedResponsesAsync<TAzureServiceResponse>(
            IRestClient restClient,
            RestRequest restRequest,
            CancellationToken cancelToken,
            Action<TAzureServiceResponse, RestResponse> restResponseCallback = null,
            Action<TAzureServiceResponse, TAzureServiceResponse> mergeCallback = null)
            where TAzureServiceResponse : AzureServiceResponse, new()
        {
            // Starts empty and only grows through mergeCallback; without a merge callback the
            // caller receives an empty response even when all pages succeed.
            var completeResponse = new TAzureServiceResponse();

            // Set by the success callback from the page response; an empty or missing token ends
            // the loop after the current page.
            string continuationToken = null;
            // just for continuation
            do
            {
                await ContinuationHeaderLock.WaitAsync(cancelToken);
                // The finally removes the header on every path, including an error return or an
                // exception, so later requests on the shared client never carry a stale token.
                try
                {
                    // set continuation token
                    if (!string.IsNullOrEmpty(continuationToken))
                        restClient.DefaultRequestHeaders.AddCustomHeader(HttpHeaderContinuationToken, continuationToken);
                    // The callback runs only for successful responses, so continuationToken is
                    // updated only after a page actually succeeded.
                    var azureResponse = await GetRedirectedContinuedResponseAsync<TAzureServiceResponse>(
                        restClient,
                        restRequest,
                        cancelToken,
                        (response, restResponse) =>
                        {
                            // invoke external callback method
                            if (restResponseCallback != null)
                                restResponseCallback(response, restResponse);

                            // get continuation token to call the same API again with this continuation token
                            continuationToken = restResponse.ContinuationToken;
                        });

                    // An error on any page discards pages merged so far and returns that page's
                    // error response instead.
                    if (azureResponse.HasError)
                        return azureResponse;

                    // The merge target is the accumulated response and the source is the current
                    // page, in that order.
                    if (mergeCallback != null)
                        mergeCallback(completeResponse, azureResponse);
                }
                finally
                {
                    try
                    {
                        // remove continuation token
                        restClient.DefaultRequestHeaders.RemoveCustomHeader(HttpHeaderContinuationToken);
                    }
                    finally
                    {
                        ContinuationHeaderLock.Release();
                    }
                }

            } while (!string.IsNullOrEmpty(continuationToken));

            return completeResponse;
        }

        /// <summary>
        /// Gets the redirected response async.
        /// </summary>
        /// <typeparam name="TAzureServiceResponse">Azure service response message as the result of the async(!) request.</typeparam>
        /// <param name="restClient">REST client.</param>
        /// <param name="restRequest">REST request.</param>
        /// <param name="cancelationToken">Cancelation token.</param>
        /// <param name="restResponseCallback">REST response callback.</param>
        /// <returns>TAzureServiceResponse</returns>
        public static async Task<TAzureServiceResponse> GetRedirectedContinuedResponseAsync<TAzureServiceResponse>(
                                                                            IRestClient restClient,
                                                                            RestRequest restRequest,
                                                                            CancellationToken cancelationToken,
                                                                            Action<TAzureServiceResponse, RestResponse> restResponseCallback = null)
            where TAzureServiceResponse : AzureServiceResponse, new()
        {
            // Kept outside the loop so the last response can be passed to the callback after the
            // redirects end.
            RestResponse restResponse;

            // add original requested URI as first item to the list
            var requestedUris = new List<string>();
            // Seeding the list with the original URI stops a redirect that points back to the
            // start from looping forever.
            requestedUris.Add(restRequest.RequestUri.AbsoluteUri);

            TAzureServiceResponse azureServiceResponse;
            do
            {
                // The same request object is resent with only its URI changed, so the caller's
                // request ends up pointing at the last redirect target.
                restResponse = await restClient.SendAsync(restRequest, cancelationToken);

                azureServiceResponse = AzureResponseHelper.CreateAzureResponse<TAzureServiceResponse>(restResponse);
                Uri redirectUrl;
                // Redirect only on a TemporaryRedirect error with a location not yet visited; a
                // repeated location ends the loop and returns that redirect error.
                if (azureServiceResponse.HasError &&
                    ShouldRedirect(azureServiceResponse, out redirectUrl) &&
                    !requestedUris.Contains(redirectUrl.AbsoluteUri))
                {
                    // remember redirect url
                    requestedUris.Add(redirectUrl.AbsoluteUri);
                    // update request uri and send/wait for response again
                    restRequest.RequestUri = redirectUrl;
                }
                else
                {
                    // no more redirects make loop break and return the response
                    break;
                }
            } while (true);

            // invoke callback for successfull responses
            if (!azureServiceResponse.HasError && restResponseCallback != null)
                restResponseCallback(azureServiceResponse, restResponse);

            // May still carry an error, including an unfollowed redirect; callers check HasError.
            return azureServiceResponse;
        }

        /// <summary>
        /// If we have a redirect error setup the new redirect url so the request will be performed against that url instead.
        /// </summary>
        /// <param name="serviceResponse">Service response.</param>
        /// <param name="redirectUrl">The redirect URL to use.</param>
        /// <returns>true if we need to redirect.</returns>
        private static bool ShouldRedirect(AzureServiceResponse serviceResponse, out Uri redirectUrl)
        {
            // All three conditions are required; a redirect error without a location is returned
            // as an ordinary error.
            if (serviceResponse.Error != null &&
                serviceResponse.Error.ErrorCode == AzureErrorCode.TemporaryRedirect &&
                serviceResponse.Error.RedirectUri != null)
            {
                redirectUrl = serviceResponse.Error.RedirectUri;
                return true;
            }
            redirectUrl = null;
            return false;
        }
        #endregion
    }
}
