/*
 * Extends ILogger with a settable application log level and a SetupChannels method.
 */
namespace Elnono.AppFactory.Framework.Core.Diagnostics
{
    public interface ILoggingService : ILogger
    {
        LoggingLevel ApplicationLogLevel { get; set; }

        void SetupChannels();
    }
}
