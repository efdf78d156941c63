namespace Elnono.MobileAzureManager.Core.Models
{
    /// <summary>
    /// Unknown is 0 and so is the default.
    /// </summary>
    public enum VirtualMachineStatus
    {
        Unknown,
        Starting,
        Started,
        Stopping,
        Stopped,
        Warning,
        Terminated,
        // Other names the callers use for the members above.
        Running = Started,
        Deallocated = Stopped,
        Stoped = Warning,
        StopedDeallocated = Stopped
    }
}
