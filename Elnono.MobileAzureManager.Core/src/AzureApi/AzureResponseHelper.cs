using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using static Elnono.AppFactory.Framework.Core.Dalveno;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.AzureApi.Messages;
using Elnono.MobileAzureManager.Core.RestApi;


namespace Elnono.MobileAzureManager.Core.AzureApi
{
    /// <summary>
    /// Helper methods to handle azure responses.
    /// </summary>
    public static class AzureResponseHelper
    {
        #region Methods

        /// <summary>
        /// Deserializes an object from a xml string
        /// </summary>
        /// <typeparam name="TRoot">Root element.</typeparam>
        /// <param name="xml">XML string.</param>
        /// <returns>Returns instance of type TRoot.</returns>
        public static TRoot Deserialize<TRoot>(string xml) where TRoot : class
        {
            Logger.LogVerbose(">>> Deserializing object of type '{0}' from xml.", typeof(TRoot).Name);

            try
            {
                // create DataContractSerializer to deserialize string to an instance of type TRoot
                var dataContractSerializer = new DataContractSerializer(typeof(TRoot));
                // The string is written to a UTF-8 stream because ReadObject reads from a stream,
                // not a string.
                using (Stream stream = new MemoryStream())
                {
                    using (var sw = new StreamWriter(stream, Encoding.UTF8))
                    {
                        sw.Write(xml);
                        sw.Flush();
                        // Rewind after flushing; otherwise ReadObject would start at the end and
                        // find no content.
                        stream.Position = 0;

                        // return the result immediately
                        var deserializedObject = dataContractSerializer.ReadObject(stream) as TRoot;

                        // A root of another type yields null through the "as" cast rather than an
                        // exception.
                        return deserializedObject;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure, including malformed XML, becomes a CommunicationException, so
                // callers see one exception type.
                Tracker.TrackException(exception);
                Logger.LogWarning("Error while deserializing Azure response xml as object of type '{0}'.", typeof(TRoot).Name);
                Logger.LogVerbose(xml);
                // throw custom exception whenever there's an error
                throw new CommunicationException(CommunicationFailure.InvalidResponseReceived);
            }
        }

        /// <summary>
        /// Given a RestResponse creates a AzureServiceResponse of type TAzureResponse.
        ///
        /// 1. If the http status code is 'successful' then return the TAzureResponse.
        /// 2. Otherwise translate get the http status code into an 'AzureErrorCode' and return a TAzureResponse with the Error field poolulated.
        /// </summary>
        /// <typeparam name="TAzureResponse">Type of AzureServiceResponse.</typeparam>
        /// <param name="restResponse">Rest response received as response.</param>
        /// <returns>If succesfull returns TAzureResponse. Otherwise null.</returns>
        public static TAzureResponse CreateAzureResponse<TAzureResponse>(RestResponse restResponse) where TAzureResponse : AzureServiceResponse, new()
        {
            Logger.LogVerbose("AzureResponseHelper.CreateAzureResponse");

            // Callers always receive either a response or an exception; a null input is a
            // programming error.
            if (restResponse == null) throw new ArgumentNullException("restResponse");

            var azureServiceResponse = new TAzureResponse();

            // Status codes 200 to 299 give a response with no error and no body parsed here.
            if (IsSuccessfull(restResponse))
                return azureServiceResponse;

            // handle special azure error status code and known azure services error
            if (IsKnownAzureServiceError(restResponse))
            {
                // deserialize error response
                try
                {
                    // A 307 carries its target in RedirectUri, taken from the response rather than
                    // from the XML body.
                    azureServiceResponse.Error = Deserialize<AzureError>(restResponse.Content);
                    azureServiceResponse.Error.RedirectUri = restResponse.RedirectUri;
                    Logger.LogInformation(">>> Request failed with code '{0}'.", azureServiceResponse.Error.Code);
                    Tracker.TrackEvent("AzureError", "Success", restResponse.Content);
                }
                catch (Exception exception)
                {
                    // A body that cannot be read still yields an error response so known status
                    // codes never throw; its code stays unset.
                    Logger.LogError(exception, ">>> Deserialization of error failed.");
                    Tracker.TrackException(exception);
                    Tracker.TrackEvent("AzureError", "Fail", restResponse.Content);
                    azureServiceResponse.Error = new AzureError();
                }
                return azureServiceResponse;
            }

            // Statuses outside 2xx and the known list, such as 401 or 408, end as exceptions
            // rather than error responses.
            var exp = CreateException(restResponse);
            throw exp;
        }

        /// <summary>
        /// Determines whether request/response was successfull or not.
        /// </summary>
        /// <param name="restResponse">Rest response.</param>
        /// <returns>True if http status code between 200..299.</returns>
        /// <see cref="Requirement">
        /// | # | ID          | Description                                                                                                |
        /// |---|-------------|------------------------------------------------------------------------------------------------------------|
        /// | 1 | nwc-REQ-043 | Upon successful operation, the 'application/xml' or 'null' media type will be provided as part of the API |
        /// </see>
        private static bool IsSuccessfull(RestResponse restResponse)
        {
            // 200 inclusive to 300 exclusive; 3xx including 307 is not success.
            return restResponse.StatusCode >= 200 && restResponse.StatusCode < 300;
        }

        /// <summary>
        /// Determines whether given HTTP status code is defined as a known Azure error.
        /// </summary>
        /// <param name="restResponse">The rest response.</param>
        /// <returns>Returns true if status code was found in "the list of known Azure services error HTTP status codes" (<seealso cref="Azure.ErrorHttpStatusCodes" />).</returns>
        /// <seealso href="http://msdn.microsoft.com/en-us/library/windowsazure/ee460804.aspx">http://msdn.microsoft.com/en-us/library/windowsazure/ee460804.aspx</seealso>
        private static bool IsKnownAzureServiceError(RestResponse restResponse)
        {
            // Only these codes are expected to carry an XML error body.
            return Azure.ErrorHttpStatusCodes.Contains(restResponse.StatusCode);
        }

        /// <summary>
        /// Creates an exception corresponding to the error with the following preference:
        ///  1. Exception types which target specific audience, (i.e. <see cref="AuthenticationException" /> if the error is related to authentication).
        ///  2. Most General exception type, (i.e. <see cref="CommunicationException" />) if a more specific type is not available.
        /// </summary>
        /// <param name="restResponse">Rest response.</param>
        /// <returns>Appropriate exception class.</returns>
        /// <remarks>
        /// Exception messages will be defaulted to a generic message or retrived from resource
        /// bundle based on the type of exception.
        /// </remarks>
        private static Exception CreateException(RestResponse restResponse)
        {
            Logger.LogInformation(">>> AzureResponseHelper.CreateException for errorcode '{0}'.", restResponse.StatusCode);

            // The integer is parsed through its string form, so any number parses, and values with
            // no named member match no case.
            var statusCodeString = restResponse.StatusCode.ToString();

            System.Net.HttpStatusCode statusCode;
            if (Enum.TryParse(statusCodeString, out statusCode))
            {
                switch (statusCode)
                {
                    // Multiple Choices
                    // Unused
                    // Expectation Failed
                    // Not Implemented
                    case System.Net.HttpStatusCode.MultipleChoices:
                    case System.Net.HttpStatusCode.Unused:
                    case System.Net.HttpStatusCode.ExpectationFailed:
                    case System.Net.HttpStatusCode.NotImplemented:
                        return new CommunicationException(CommunicationFailure.InvalidResponseReceived, null);

                    // Moved Permanently
                    // Bad Request
                    case System.Net.HttpStatusCode.MovedPermanently:
                    case System.Net.HttpStatusCode.BadRequest:
                        return new CommunicationException(CommunicationFailure.Unknown, null);

                    // Proxy Authentication Required
                    case System.Net.HttpStatusCode.ProxyAuthenticationRequired:
                        return new AuthenticationException(AuthenticationFailure.ProxyAuthenticationRequired, null);

                    // Unauthorized
                    case System.Net.HttpStatusCode.Unauthorized:
                        return new AuthenticationException(AuthenticationFailure.NotAuthenticated, null);

                    // Forbidden
                    // Method Not Allowed
                    // Not Acceptable
                    case System.Net.HttpStatusCode.Forbidden:
                    case System.Net.HttpStatusCode.MethodNotAllowed:
                    case System.Net.HttpStatusCode.NotAcceptable:
                        return new AuthenticationException(AuthenticationFailure.NotAuthorized, null);

                    // Not Found
                    // Gone
                    case System.Net.HttpStatusCode.NotFound:
                    case System.Net.HttpStatusCode.Gone:
                        return new ConfigurationException(ConfigurationFailure.ServiceNotFound, null);

                    // Internal Server Error
                    // Gateway Timeout
                    case System.Net.HttpStatusCode.InternalServerError:
                    case System.Net.HttpStatusCode.GatewayTimeout:
                        return new CommunicationException(CommunicationFailure.ServerError, null);

                    // Conflict
                    case System.Net.HttpStatusCode.Conflict:
                        return new CommunicationException(CommunicationFailure.Conflict, null);

                    // Request Timeout
                    case System.Net.HttpStatusCode.RequestTimeout:
                        return new CommunicationException(CommunicationFailure.Timeout, null);
                }
            }

            // Unexpected Status Code!
            var message = string.Format("Unhandled REST response with status code '{0}'. Body: {1}",
                restResponse.StatusCode, restResponse.Content);
            // Unmatched statuses are tracked with body content before a generic exception, so the
            // details reach analytics though not the caller.
            var exception = new Exception(message);
            Tracker.TrackException(exception);
            Logger.LogError(exception, "AzureResponseHelper.CreateException");
            // Thrown rather than returned, so this method never returns for unmatched statuses.
            throw new UnhandledException();
        }
        #endregion
    }
}
