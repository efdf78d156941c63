using System.Collections.Generic;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;

namespace Elnono.MobileAzureManager.Core.AzureApi
{
    /// <summary>
    /// Contains Azure management API related constants and mappings.
    /// </summary>
    public static class Azure
    {
        #region Constants

        /// <summary>
        /// Default XML namespace of Azure management API messages.
        /// </summary>
        public const string DefaultNamespace = "http://schemas.microsoft.com/windowsazure";

        /// <summary>
        /// Base URL of the Azure management service; env MAM_SERVICE_URL points it at another host.
        /// </summary>
        public static string ServiceUrl
        {
            get { return System.Environment.GetEnvironmentVariable("MAM_SERVICE_URL") ?? "https://management.core.windows.net/"; }
        }

        /// <summary>
        /// Version of the Azure management API.
        /// </summary>
        public const string ApiVersion = "2014-05-01";

        #endregion

        #region Fields

        /// <summary>
        /// List of known Azure services error HTTP status codes.
        /// </summary>
        public static readonly int[] ErrorHttpStatusCodes = { 307, 400, 403, 404, 409, 500, 503 };

        /// <summary>
        /// Maps each Azure error code to its severity.
        /// </summary>
        public static readonly Dictionary<AzureErrorCode, AzureErrorSeverity> ErrorCodeToSeverityMapping =
            new Dictionary<AzureErrorCode, AzureErrorSeverity>
            {
                { AzureErrorCode.AuthenticationFailed, AzureErrorSeverity.ThisSubscription },
                { AzureErrorCode.ForbiddenError, AzureErrorSeverity.ThisSubscription },
                { AzureErrorCode.BadRequest, AzureErrorSeverity.ThisRequestType },
                { AzureErrorCode.ConflictError, AzureErrorSeverity.ThisRequest },
                { AzureErrorCode.InternalError, AzureErrorSeverity.ThisRequest },
                { AzureErrorCode.InvalidHttpVerb, AzureErrorSeverity.ThisRequestType },
                { AzureErrorCode.InvalidXmlRequest, AzureErrorSeverity.ThisRequest },
                { AzureErrorCode.MissingOrIncorrectVersionHeader, AzureErrorSeverity.AllRequests },
                { AzureErrorCode.MissingOrInvalidRequiredQueryParameter, AzureErrorSeverity.ThisRequestType },
                { AzureErrorCode.NotFound, AzureErrorSeverity.ThisRequest },
                { AzureErrorCode.ResourceNotFound, AzureErrorSeverity.ThisRequest },
                { AzureErrorCode.OperationTimedOut, AzureErrorSeverity.ThisRequest },
                { AzureErrorCode.ServerBusy, AzureErrorSeverity.AllRequests },
                { AzureErrorCode.SubscriptionDisabled, AzureErrorSeverity.ThisSubscription },
                { AzureErrorCode.TemporaryRedirect, AzureErrorSeverity.ThisRequest },
                { AzureErrorCode.Unknown, AzureErrorSeverity.Unknown }
            };

        #endregion
    }
}
