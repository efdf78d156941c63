/*
 * Maps one WebSpace element into an object, with the Subscription element filling SubscriptionId.
 * UniqueId is derived on each read and is not serialized.
 */
using System.Runtime.Serialization;
using Elnono.MobileAzureManager.Core.Utils;

namespace Elnono.MobileAzureManager.Core.AzureApi.Dtos
{
    [DataContract(Name = "WebSpace", Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class WebSpaceDto : IDto
    {
        [DataMember]
        public string GeoRegion { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember(Name = "Subscription")]
        public string SubscriptionId { get; set; }
        
        public string UniqueId { get { return Utils.UniqueId.CreateFrom(this); } }
    }
}
