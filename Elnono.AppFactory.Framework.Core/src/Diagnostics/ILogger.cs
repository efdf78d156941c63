/*
 * Declares the shared logging contract: one method per LoggingLevel, each taking an event string
 * and params arguments, plus overloads carrying an exception for Warning, Error and Critical.
 */
namespace Elnono.AppFactory.Framework.Core.Diagnostics
{
    public interface ILogger
    {
        void LogVerbose(string eventString, params object[] args);

        void LogInformation(string eventString, params object[] args);

        void LogWarning(System.Exception exception, string eventString, params object[] args);

        void LogWarning(string eventString, params object[] args);

        void LogError(System.Exception exception, string eventString, params object[] args);

        void LogError(string eventString, params object[] args);

        void LogCritical(System.Exception exception, string eventString, params object[] args);

        void LogCritical(string eventString, params object[] args);
    }
}
