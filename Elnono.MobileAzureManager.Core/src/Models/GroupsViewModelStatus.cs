namespace Elnono.MobileAzureManager.Core.Models
{
    /// <summary>
    /// Default is 0, the mode used when none is set.
    /// </summary>
    public enum GroupsViewModelStatus
    {
        Default,
        Selection,
        NewGroup,
        // Other names the callers use for the members above.
        NewGroupingOpen = NewGroup,
        GroupSelectedEditInProgress = NewGroup,
        LoadedDataSuccessfully = Default
    }
}
