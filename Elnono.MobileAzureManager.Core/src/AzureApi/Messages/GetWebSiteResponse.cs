/*
 * Carries the single site returned by a site read, mapped from the element named WebSite.
 */
using System.Runtime.Serialization;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;

namespace Elnono.MobileAzureManager.Core.AzureApi.Messages
{
    public class GetWebSiteResponse : AzureServiceResponse
    {
        [DataMember(Name = "WebSite")]
        public WebSiteDto WebSite { get; set; }
    }
}
