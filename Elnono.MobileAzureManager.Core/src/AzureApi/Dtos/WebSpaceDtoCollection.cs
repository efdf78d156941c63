/*
 * Lets the serializer read a WebSpaces element into a list, with one WebSpaceDto per WebSpace
 * child.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elnono.MobileAzureManager.Core.AzureApi.Dtos
{
    [CollectionDataContract(Name = "WebSpaces", Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class WebSpaceDtoCollection : List<WebSpaceDto>
    {
    }
}
