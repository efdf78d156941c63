using System.Xml.Serialization;

namespace Elnono.MobileAzureManager
{
    /// <summary>
    /// A schema 2.0 .publishsettings file: one profile whose subscriptions each carry their own management
    /// certificate.
    /// </summary>
    [XmlRoot("PublishData")]
    public class PublishData
    {
        [XmlElement("PublishProfile")]
        public Profile PublishProfile { get; set; }

        public class Profile
        {
            [XmlElement("Subscription")]
            public Subscription[] Subscriptions { get; set; }
        }

        public class Subscription
        {
            [XmlAttribute("Id")]
            public string Id { get; set; }

            [XmlAttribute("Name")]
            public string Name { get; set; }

            [XmlAttribute("ManagementCertificate")]
            public string ManagementCertificate { get; set; }
        }
    }
}
