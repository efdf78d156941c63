/*
 * Describes an update that sets one site's state to Running by sending a fixed Site XML body to
 * that site's path.
 */
using System;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;

namespace Elnono.MobileAzureManager.Core.AzureApi.Messages
{
    public class StartWebSiteRequest : AzureServiceRequest
    {    
        protected override RestApi.RestOperation Operation
        {
            get { return RestApi.RestOperation.Update; }
        }

        protected override Uri RelativeRequestUri
        {
            // Same path shape as a single-site read, so one address serves both reading and
            // updating a named site.
            get { return new Uri(string.Format("{0}/services/webspaces/{1}/sites/{2}", 
                                    SubscriptionId, WebSpace, WebSite), UriKind.Relative); }
        }

        
        public string WebSpace { get; set; }

        public string WebSite { get; set; }

        /// <summary>
        /// The body is identical for every site; only the request path selects which site changes.
        /// </summary>
        public override string Body
        {
        get
        {
            // Every element except AvailabilityState, State and UsageState is marked nil, so only
            // those three carry values. State is Running, the one value that differs from the stop
            // body.
            return @"<Site xmlns=""http://schemas.microsoft.com/windowsazure"" xmlns:i=""http://www.w3.org/2001/XMLSchema-instance"">
	<AdminEnabled i:nil=""true""/>
	<AvailabilityState>Normal</AvailabilityState>
	<ComputeMode i:nil=""true""/>
	<Enabled i:nil=""true""/>
	<EnabledHostNames i:nil=""true"" xmlns:a=""http://schemas.microsoft.com/2003/10/Serialization/Arrays""/>
	<HostNameSslStates i:nil=""true""/>
	<HostNames i:nil=""true"" xmlns:a=""http://schemas.microsoft.com/2003/10/Serialization/Arrays""/>
	<Name i:nil=""true""/>
	<Owner i:nil=""true""/>
	<RepositorySiteName i:nil=""true""/>
	<SKU i:nil=""true""/>
	<SSLCertificates i:nil=""true""/>
	<SelfLink i:nil=""true""/>
	<ServerFarm i:nil=""true""/>
	<SiteMode i:nil=""true""/>
	<SiteProperties i:nil=""true""/>
	<State>Running</State>
	<UsageState>Normal</UsageState>
	<WebSpace i:nil=""true""/>
</Site>";           
        }
        }
    }
}
