/*
 * Lets the serializer read a Sites element into a list, with one WebSiteDto per Site child.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elnono.MobileAzureManager.Core.AzureApi.Dtos
{
    [CollectionDataContract(Name = "Sites", Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class WebSiteDtoCollection : List<WebSiteDto>
    {
    }
}
