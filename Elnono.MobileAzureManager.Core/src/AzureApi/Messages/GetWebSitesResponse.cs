/*
 * Holds the sites from a web space listing, mapped from the element named Site.
 */
using System.Runtime.Serialization;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;

namespace Elnono.MobileAzureManager.Core.AzureApi.Messages
{
    public class GetWebSitesResponse : AzureServiceResponse
    {
        [DataMember(Name = "Site")]
        public WebSiteDtoCollection WebSites { get; set; }
    }
}
