namespace Elnono.MobileAzureManager.Core.Models
{
    /// <summary>
    /// Unknown is 0 and so is the default.
    /// </summary>
    public enum PowerStatus
    {
        Unknown,
        Starting,
        Started,
        Stopping,
        Stopped,
        // Other names the callers use for the members above.
        Running = Started
    }
}
