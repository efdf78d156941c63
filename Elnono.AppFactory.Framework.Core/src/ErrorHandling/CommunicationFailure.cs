/*
 * Lists communication failure reasons and maps many alias names onto them, so each alias compares
 * equal to its target.
 */
using Elnono.AppFactory.Framework.Core.Provider;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    public enum CommunicationFailure
    {
        /// <summary>
        /// Value 0, so an unset CommunicationFailure reads as Unknown.
        /// </summary>
        Unknown,
        ServiceNotAvailable,
        UnexpectedAnswerFromService,
        NoConnectionAvailable,
        Conflict,
        Timeout,
        NetworkIssue,
        ConnectionFailed,
        ConnectionServiceNotAvailable,
        ExternalResourceNotAvailable,
        InvalidOperation,
        NoConnectionToQbert,
        NotFound404,
        RequestFailed,
        ServerError,
        ServiceTransmissionFailure,
        Unauthorized,
        VpnCredentialsNotFound,
        VpnNotSupportedBySimulator,
        // Other names the callers use for the members above.
        ConflictResponse = Conflict,
        /// <summary>
        /// ConflictResponse, ConflictingResults and Duplicate all equal Conflict, so a switch may
        /// name only one of them; repeated constant case labels do not compile.
        /// </summary>
        ConflictingResults = Conflict,
        Duplicate = Conflict,
        ConnectionFailure = ConnectionFailed,
        InvalidResponseReceived = UnexpectedAnswerFromService,
        /// <summary>
        /// ToString returns a single name for a shared value, so a logged alias may differ from the
        /// one the code used.
        /// </summary>
        MessageCorruptOrMalformed = UnexpectedAnswerFromService,
        ParseResponse = UnexpectedAnswerFromService,
        NetworkNotAvailable = NoConnectionAvailable,
        NoInternet = NoConnectionAvailable,
        NoInternetAccess = NoConnectionAvailable,
        NoInternetConnection = NoConnectionAvailable,
        NotConnectedToInternet = NoConnectionAvailable,
        ServerSideError = ServerError
    }
}
