// Stands in for the Azure Service Management endpoint: the data the stand-in server keeps (loaded from state.json).
using System.Collections.Generic;

namespace AzureManagement
{
    public class AzureState
    {
        public string ManagementCertificate { get; set; }
        public int PageSize { get; set; }
        public List<SubscriptionState> Subscriptions { get; set; } = new List<SubscriptionState>();
    }

    public class SubscriptionState
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Status { get; set; } = "Active";
        public string AdminEmail { get; set; }
        public int MaxCoreCount { get; set; }
        public int MaxHostedServices { get; set; }
        public int MaxStorageAccounts { get; set; }
        public int CurrentStorageAccounts { get; set; }
        public List<CloudServiceState> CloudServices { get; set; } = new List<CloudServiceState>();
        public List<WebSpaceState> WebSpaces { get; set; } = new List<WebSpaceState>();
    }

    public class CloudServiceState
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string AffinityGroup { get; set; }
        public string Status { get; set; } = "Created";
        public List<DeploymentState> Deployments { get; set; } = new List<DeploymentState>();
    }

    public class DeploymentState
    {
        public string Name { get; set; }
        public string Slot { get; set; } = "Production";
        public string Status { get; set; }
        public bool Locked { get; set; }
        public string PrivateId { get; set; }
        public string Url { get; set; }
        public string InternalDnsSuffix { get; set; }
        public string VirtualNetworkName { get; set; }
        public List<string> VirtualIPs { get; set; } = new List<string>();
        public List<RoleState> Roles { get; set; } = new List<RoleState>();
    }

    public class RoleState
    {
        public string RoleName { get; set; }
        public string InstanceName { get; set; }
        public string Size { get; set; }
        public string PowerState { get; set; }
        public string InstanceStatus { get; set; }
        public string IpAddress { get; set; }
        public string OS { get; set; }
        public string SourceImageName { get; set; }
        public List<EndpointState> Endpoints { get; set; } = new List<EndpointState>();
    }

    public class EndpointState
    {
        public string Name { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
        public int LocalPort { get; set; }
    }

    public class WebSpaceState
    {
        public string Name { get; set; }
        public string GeoRegion { get; set; }
        public List<SiteState> Sites { get; set; } = new List<SiteState>();
    }

    public class SiteState
    {
        public string Name { get; set; }
        public string State { get; set; }
        public string Sku { get; set; }
        public List<string> HostNames { get; set; } = new List<string>();
    }
}
