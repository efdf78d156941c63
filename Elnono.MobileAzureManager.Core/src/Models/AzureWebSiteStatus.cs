/*
 * Web-site lifecycle states; Unknown is 0 and so the default.
 */
namespace Elnono.MobileAzureManager.Core.Models
{
    public enum AzureWebSiteStatus
    {
        Unknown,
        Creating,
        Starting,
        Running,
        Stopping,
        Stopped,
        Deleting
    }
}
