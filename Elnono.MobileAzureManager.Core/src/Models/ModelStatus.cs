/*
 * Coarse model status: unknown, in transition, started or stopped.
 */
namespace Elnono.MobileAzureManager.Core.Models
{
    public enum ModelStatus
    {
        Unknown,
        InTransition,
        Started,
        Stopped
    }
}
