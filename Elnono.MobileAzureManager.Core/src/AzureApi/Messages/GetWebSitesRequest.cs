/*
 * Describes a read of all sites in one web space.
 */
using System;

namespace Elnono.MobileAzureManager.Core.AzureApi.Messages
{
    public class GetWebSitesRequest : AzureServiceRequest
    {    
        protected override RestApi.RestOperation Operation
        {
            get { return RestApi.RestOperation.Read; }
        }

        protected override Uri RelativeRequestUri
        {
            // The trailing slash is part of the path; "abc" and "ws1" give
            // abc/services/webspaces/ws1/sites/.
            get { return new Uri(string.Format("{0}/services/webspaces/{1}/sites/", 
                                    SubscriptionId, WebSpace), UriKind.Relative); }
        }

        
        public string WebSpace { get; set; }
    }
}
