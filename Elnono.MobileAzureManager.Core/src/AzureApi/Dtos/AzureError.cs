using System;
using System.Linq;
using System.Runtime.Serialization;
using static Elnono.AppFactory.Framework.Core.Dalveno;

namespace Elnono.MobileAzureManager.Core.AzureApi.Dtos
{
    /// <summary>
    /// Contains information of a Azure error returned by an API.
    /// </summary>
    /// <remarks>
    /// http://msdn.microsoft.com/en-us/library/windowsazure/ee91836.aspx
    /// Azure Error DTO
    /// <Error xmlns="http://schemas.microsoft.com/windowsazure">
    ///   <Code>PendingRedirect</Code>
    ///   <Message>Your request is being directed to the datacenter where your subscription data is located.</Message>
    ///   <ExtendedCode>204</ExtendedCode>
    /// </Error>
    /// </remarks>
    [DataContract(Name = "Error", Namespace = Azure.DefaultNamespace)]
    public class AzureError
    {
        #region Properties

        /// <summary>
        /// A code, which identifies the type of error returned.
        /// </summary>
        [DataMember(Order = 0)]
        public string Code
        {
            // ErrorCode and Severity are derived only in the setter, so they stay default until
            // Code is assigned, as on an error built with new AzureError().
            get { return _code; }
            set
            {
                _code = value;

                AzureErrorCode enumValue;
                // Case-insensitive, so "notfound" maps to NotFound; numeric strings also parse, as
                // Enum.TryParse accepts them.
                if (Enum.TryParse(Code, true, out enumValue))
                {
                    ErrorCode = enumValue;
                }
                else
                {
                    // Unknown codes are logged and tracked but do not fail deserialization; they
                    // map to Unknown.
                    Logger.LogWarning("Could not parse error code '{0}' as AzureErrorCode", _code);
                    Tracker.TrackEvent("UnknownAzureErrorCode", "ErrorCode", _code);
                    ErrorCode = AzureErrorCode.Unknown;
                }
            }
        }

        /// <summary>
        /// A message describing the specific error.
        /// </summary>
        [DataMember(Order = 1)]
        public string Message { get; set; }

        /// <summary>
        /// An additional string code, which identifies the type of error returned.
        /// </summary>
        [DataMember(Order = 2)]
        public string ExtendedCode { get; set; }

        /// <summary>
        /// Value of Code field translated into the type AzureErrorCode.
        /// </summary>
        public AzureErrorCode ErrorCode { get; private set; }

        /// <summary>
        /// Severity of the error.
        /// </summary>
        public AzureErrorSeverity Severity
        {
            // Throws KeyNotFoundException for any AzureErrorCode value missing from
            // ErrorCodeToSeverityMapping, so new enum members need an entry there.
            get { return Azure.ErrorCodeToSeverityMapping[ErrorCode]; }
        }

        /// <summary>
        /// If this is a redirect error the uri to redirect to will be here.
        /// Avaiable from Location specified in the response.
        /// </summary>
        public Uri RedirectUri { get; set; }

        #endregion

        #region Fields

        private string _code;

        #endregion
    }
}
