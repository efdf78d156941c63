namespace Elnono.MobileAzureManager.Core.ViewModels
{
    /// <summary>
    /// Values are fixed explicitly at 0 and 1.
    /// </summary>
    public enum SubscriptionsViewModelMode
    {
        Default = 0,
        Selection = 1,
        // Other names the callers use for the members above.
        Normal = Default,
        Selectable = Selection
    }
}
