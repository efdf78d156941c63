/*
 * Selects the exception message for a configuration failure from the CoreErrorMessages resource
 * strings. The base constructor takes the reason and optional custom message, then the switch on
 * Failure assigns ExceptionMessage.
 */
using Elnono.AppFactory.Framework.Core.Resources;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    /// <summary>
    /// Exception for configuration errors
    /// </summary>
    public class ConfigurationException : AppException<ConfigurationFailure>
    {
        public ConfigurationException(ConfigurationFailure reason, string customMessage = null)
            : base(reason, customMessage)
        {
            // Each named failure maps to its own Configuration_ resource string. For example,
            // InvalidProxy selects Configuration_InvalidProxy.
            switch (this.Failure)
            {
                case ConfigurationFailure.CredentialsNotValid:
                    ExceptionMessage = CoreErrorMessages.Configuration_CredentialsNotValid;
                    break;
                case ConfigurationFailure.DefaultCredentialsNotValid:
                    ExceptionMessage = CoreErrorMessages.Configuration_DefaultCredentialsNotValid;
                    break;
                case ConfigurationFailure.InvalidProxy:
                    ExceptionMessage = CoreErrorMessages.Configuration_InvalidProxy;
                    break;
                case ConfigurationFailure.InvalidServiceUrl:
                    ExceptionMessage = CoreErrorMessages.Configuration_InvalidServiceUrl;
                    break;
                case ConfigurationFailure.Unknown:
                    ExceptionMessage = CoreErrorMessages.Configuration_Unknown;
                    break;
                // Only values outside the five named cases land here and get the generic
                // UnknownError text. ConfigurationFailure.Unknown is handled above with its own
                // message.
                default:
                    ExceptionMessage = CoreErrorMessages.UnknownError;
                    break;


            }
        }
    }
}
