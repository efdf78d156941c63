/*
 * Maps one site element from the management API's XML into an object through the data contract
 * serializer. SubscriptionId and UniqueId have no DataMember, so the serializer neither reads nor
 * writes them.
 */
using System.Runtime.Serialization;
using Elnono.MobileAzureManager.Core.Utils;

namespace Elnono.MobileAzureManager.Core.AzureApi.Dtos
{
    [DataContract(Name = "Site", Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class WebSiteDto : IDto
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember(Name = "WebSpace")]
        public string WebSpaceName { get; set; }

        [DataMember]
        public string[] EnabledHostNames { get; set; }

        [DataMember]
        public string SKU { get; set; }

        public string SubscriptionId { get; set; }
        /// <summary>
        /// Recomputed from the object's current values on every read, not stored.
        /// </summary>
        public string UniqueId { get { return Utils.UniqueId.CreateFrom(this); } }
    }
}
