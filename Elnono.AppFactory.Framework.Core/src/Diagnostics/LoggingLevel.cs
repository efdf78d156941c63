namespace Elnono.AppFactory.Framework.Core.Diagnostics
{
    /// <summary>
    /// Members run 0 to 4 from Verbose to Critical; reordering changes any comparison of levels.
    /// </summary>
    public enum LoggingLevel
    {
        Verbose,
        Information,
        Warning,
        Error,
        Critical,
        // Another name the callers use for the member above.
        Info = Information
    }
}
