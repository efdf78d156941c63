/*
 * Describes a read of one site, addressed by subscription, web space and site name.
 */
using System;

namespace Elnono.MobileAzureManager.Core.AzureApi.Messages
{
    public class GetWebSiteRequest : AzureServiceRequest
    {    
        protected override RestApi.RestOperation Operation
        {
            get { return RestApi.RestOperation.Read; }
        }

        protected override Uri RelativeRequestUri
        {
            // Uses the inherited SubscriptionId; for example, "abc", "ws1" and "site1" give the
            // relative path abc/services/webspaces/ws1/sites/site1.
            get { return new Uri(string.Format("{0}/services/webspaces/{1}/sites/{2}", 
                                    SubscriptionId, WebSpaceName, WebSiteName), UriKind.Relative); }
        }
        
        public string WebSpaceName { get; set; }

        public string WebSiteName { get; set; }
    }
}
