/*
 * Holds the web spaces listed for a subscription, mapped from the element named WebSpace.
 */
using System.Runtime.Serialization;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;

namespace Elnono.MobileAzureManager.Core.AzureApi.Messages
{
    public class GetWebSpacesResponse : AzureServiceResponse
    {
        [DataMember(Name = "WebSpace")]
        public WebSpaceDtoCollection WebSpaces { get; set; }
    }
}
