/*
 * Deployment slots; Unknown is 0 and so the default value.
 */
namespace Elnono.MobileAzureManager.Core.Models
{
    public enum DeploymentSlot
    {
        Unknown,
        Staging,
        Production
    }
}
