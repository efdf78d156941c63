/*
 * Describes a read of every web space in a subscription.
 */
using System;

namespace Elnono.MobileAzureManager.Core.AzureApi.Messages
{
    public class GetWebSpacesRequest : AzureServiceRequest
    {    
        protected override RestApi.RestOperation Operation
        {
            get { return RestApi.RestOperation.Read; }
        }

        protected override Uri RelativeRequestUri
        {
            // A SubscriptionId of "abc" gives abc/services/webspaces/.
            get { return new Uri(string.Format("{0}/services/webspaces/", SubscriptionId), UriKind.Relative); }
        }
    }
}
