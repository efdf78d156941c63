namespace Elnono.MobileAzureManager.Core.Models
{
    /// <summary>
    /// Unknown is 0 and so is the default.
    /// </summary>
    public enum SubscriptionStatus
    {
        Unknown,
        Active,
        Disabled,
        // Other names the callers use for the members above.
        ExpirationStatusUnknown = Unknown,
        Enabled = Active
    }
}
