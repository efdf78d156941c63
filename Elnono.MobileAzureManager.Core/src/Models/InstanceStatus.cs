/*
 * States of role instances and VMs, followed by aliases that reuse existing values rather than
 * adding new ones.
 */
namespace Elnono.MobileAzureManager.Core.Models
{
    public enum InstanceStatus
    {
        Unknown,
        CreatingVM,
        StartingVM,
        CreatingRole,
        StartingRole,
        ReadyRole,
        BusyRole,
        StoppingRole,
        StoppingVM,
        DeletingVM,
        StoppedVM,
        RestartingRole,
        CyclingRole,
        FailedStartingRole,
        FailedStartingVM,
        UnresponsiveRole,
        StoppedDeallocated,
        Preparing,
        StoppedDeallocating,
        Terminated,
        Updating,
        NotReady,
        Deleted,
        Disabled,
        // Other names the callers use for the members above.
        Undefined = Unknown,
        /// <summary>
        /// Each alias shares its target's number, so Running equals ReadyRole: a switch cannot list
        /// both as case labels, and parsing either name gives the same value.
        /// </summary>
        Running = ReadyRole,
        Starting = StartingVM,
        Stopped = StoppedVM,
        Stopping = StoppingVM,
        Terminating = DeletingVM,
        Unresponsive = UnresponsiveRole,
        Busy = BusyRole,
        Preparing2 = Preparing
    }
}
