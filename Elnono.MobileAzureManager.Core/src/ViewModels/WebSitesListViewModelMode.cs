namespace Elnono.MobileAzureManager.Core.ViewModels
{
    /// <summary>
    /// Default is 0 and so is the default mode.
    /// </summary>
    public enum WebSitesListViewModelMode
    {
        Default,
        EmptyList,
        SelectSortKey,
        Selection,
        // Other names the callers use for the members above.
        SortSelect = SelectSortKey
    }
}
