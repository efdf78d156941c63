/*
 * Extends ILogger with a channel name, an enabled flag and a LoggingLevel.
 */
namespace Elnono.AppFactory.Framework.Core.Diagnostics
{
    public interface ILoggingChannel : ILogger
    {
        string Name { get; }

        bool Enabled { get; }

        LoggingLevel Level { get; }
    }
}
