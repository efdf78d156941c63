/*
 * Deployment states, transitional ones included; Unknown is 0 and so the default of unset fields.
 */
namespace Elnono.MobileAzureManager.Core.Models
{
    public enum DeploymentStatus
    {
        Unknown,
        Running,
        Suspended,
        RunningTransitioning,
        SuspendedTransitioning,
        Starting,
        Suspending,
        Deploying,
        Deleting,
        Stopping,
        Stopped
    }
}
