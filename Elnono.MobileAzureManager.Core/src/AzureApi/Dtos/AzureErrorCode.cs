/*
 * Lists error codes an Azure management response can report; Unknown comes first, so it is 0 and
 * the default of any unset field or default(AzureErrorCode).
 */
namespace Elnono.MobileAzureManager.Core.AzureApi.Dtos
{
    // from http://msdn.microsoft.com/en-us/library/azure/dd179438.aspx (column Error code)
    public enum AzureErrorCode
    {
        Unknown,
        MissingOrIncorrectVersionHeader,
        InvalidXmlRequest,
        MissingOrInvalidRequiredQueryParameter,
        InvalidHttpVerb,
        ForbiddenError,
        AuthenticationFailed,
        NotFound,
        ResourceNotFound,
        InternalError,
        OperationTimedOut,
        ServerBusy,
        SubscriptionDisabled,
        BadRequest,
        ConflictError,
        TemporaryRedirect,
    }
}
