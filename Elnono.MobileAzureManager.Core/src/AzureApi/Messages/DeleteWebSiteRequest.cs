/*
 * Describes deleting one web site as a DELETE request with no body, addressed through the
 * subscription, web space and site names.
 */
using System;

namespace Elnono.MobileAzureManager.Core.AzureApi.Messages
{
    public class DeleteWebSiteRequest : AzureServiceRequest
    {
        protected override RestApi.RestOperation Operation
        {
            get { return RestApi.RestOperation.Delete; }
        }

        protected override Uri RelativeRequestUri
        {
            // Example: SubscriptionId "s1", WebSpaceName "ws" and WebSiteName "site" give
            // "s1/services/webspaces/ws/sites/site"; a null part becomes empty.
            get { return new Uri(string.Format("{0}/services/webspaces/{1}/sites/{2}",
                                    SubscriptionId, WebSpaceName, WebSiteName), UriKind.Relative); }
        }

        public string WebSpaceName { get; set; }

        public string WebSiteName { get; set; }
    }
}
