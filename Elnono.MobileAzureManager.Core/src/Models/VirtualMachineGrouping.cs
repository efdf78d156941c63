namespace Elnono.MobileAzureManager.Core.Models
{
    /// <summary>
    /// Default is 0 and is used when no grouping has been stored.
    /// </summary>
    public enum VirtualMachineGrouping
    {
        Default,
        Location,
        PowerStatus,
        CloudService,
        Subscription,
        Custom,
        // Other names the callers use for the members above.
        None = Default,
        Status = PowerStatus,
        CloudServices = CloudService
    }
}
