/*
 * Holds one endpoint's ports, protocol, virtual IP and name. Clone's shallow MemberwiseClone copy
 * is independent because every member is an int or a string.
 */
namespace Elnono.MobileAzureManager.Core.Models
{
    public class Endpoint
    {
        public int Port { get; set; }

        public int LocalPort { get; set; }

        public string Protocol { get; set; }

        public string Vip { get; set; }

        public string Name { get; set; }

        public Endpoint Clone()
        {
            return (Endpoint)MemberwiseClone();
        }
    }
}
