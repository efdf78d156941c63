/*
 * Holds a site object for the reply to a start request; its property has no serializer mapping.
 */
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Core.AzureApi.Messages
{
    public class StartWebSiteResponse : AzureServiceResponse
    {
        public WebSiteDto WebSite { get; set; }
    }
}
