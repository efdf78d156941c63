/*
 * Selects the exception message for a communication failure from the CoreErrorMessages resource
 * strings, so callers raise these errors by reason rather than by text. The base constructor
 * receives the reason and optional custom message first. The switch then runs on the Failure
 * property and assigns ExceptionMessage.
 */
using Elnono.AppFactory.Framework.Core.Resources;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    /// <summary>
    /// Exception for communication errors
    /// </summary>
    public class CommunicationException : AppException<CommunicationFailure>
    {
        public CommunicationException(CommunicationFailure reason, string customMessage = null)
            : base(reason, customMessage)
        {
            // Switches on Failure as exposed by the base, not on the reason parameter. For
            // example, CommunicationFailure.Timeout selects Communication_Timeout.
            switch (this.Failure)
            {
                case CommunicationFailure.NoConnectionAvailable:
                    ExceptionMessage = CoreErrorMessages.Communication_NoConnectionAvailable;
                    break;
                case CommunicationFailure.ServiceNotAvailable:
                    ExceptionMessage = CoreErrorMessages.Communication_ServiceNotAvailable;
                    break;
                case CommunicationFailure.UnexpectedAnswerFromService:
                    ExceptionMessage = CoreErrorMessages.Communication_UnexpectedAnswerFromService;
                    break;
                case CommunicationFailure.Conflict:
                    ExceptionMessage = CoreErrorMessages.Communication_Conflict;
                    break;
                case CommunicationFailure.Timeout:
                    ExceptionMessage = CoreErrorMessages.Communication_Timeout;
                    break;
                case CommunicationFailure.NetworkIssue:
                    ExceptionMessage = CoreErrorMessages.Communication_NetworkIssue;
                    break;
                case CommunicationFailure.Unknown:
                    ExceptionMessage = CoreErrorMessages.Communication_Unknown;
                    break;
                // Any value outside the seven named cases, such as an integer cast to the enum,
                // falls back to the generic UnknownError message. The explicit Unknown case gets
                // Communication_Unknown instead.
                default:
                    ExceptionMessage = CoreErrorMessages.UnknownError;
                    break;
            }
        }
    }
}
