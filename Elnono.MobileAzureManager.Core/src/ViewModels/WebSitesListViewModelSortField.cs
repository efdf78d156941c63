/*
 * Fields a web-site list can sort by; Subscription is 0 and so the default.
 */
namespace Elnono.MobileAzureManager.Core.ViewModels
{
    public enum WebSitesListViewModelSortField
    {
        Subscription,
        Location,
        Status,
        Name,
    }
}
