/*
 * Describes a cloud service of one subscription together with its deployments. Clone gives a copy
 * whose Deployments list is new and filled with Deployment.Clone copies, so edits to the copy's
 * deployments leave the original's alone.
 */
namespace Elnono.MobileAzureManager.Core.Models
{
    using System.Collections.Generic;

    public class CloudService
    {
        public string SubscriptionId { get; set; }

        public string Name { get; set; }

        public string DnsName { get; set; }

        public string Location { get; set; }

        public CloudServiceStatus Status { get; set; }

        public IList<Deployment> Deployments { get; set; }

        public CloudService(string subscriptionId)
        {
            this.SubscriptionId = subscriptionId;
        }

        public CloudService Clone()
        {
            // Strings and Status are copied as they are, and a null Deployments stays null on the
            // copy.
            var copy = (CloudService)MemberwiseClone();

            if (this.Deployments == null)
            {
                return copy;
            }

            copy.Deployments = new List<Deployment>();

            foreach (Deployment deployment in this.Deployments)
            {
                copy.Deployments.Add(deployment.Clone());
            }

            return copy;
        }
    }
}
