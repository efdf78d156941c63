/*
 * Checks how AzureResponseHelper.CreateAzureResponse turns a raw RestResponse into a typed
 * response. A success status gives no error, some error statuses give an error whose code is
 * parsed from the Azure error XML body, and the other statuses throw an exception type and failure
 * chosen by the status. Every case goes through Create with one fixed redirect URI, so the error's
 * RedirectUri can be compared.
 */
using System;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.AzureApi;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.AzureApi.Messages;
using Elnono.MobileAzureManager.Core.RestApi;
using Xunit;

namespace MobileAzureManager.Tests.Core
{
    /// <summary>
    /// The shared Mvx collection keeps these tests from running in parallel with the other tests
    /// that register services in the static Mvx container.
    /// </summary>
    [Collection("Mvx")]
    public class AzureResponseHelperTests
    {
        private static readonly Uri Redirect = new Uri("http://127.0.0.1:1/redirected");

        public AzureResponseHelperTests()
        {
            // xUnit builds a new instance for each test, so the services are registered again
            // before each one.
            CoreServices.Register();
        }

        private static GetWebSiteResponse Create(int status, string content)
        {
            return AzureResponseHelper.CreateAzureResponse<GetWebSiteResponse>(new RestResponse { StatusCode = status, Content = content, RedirectUri = Redirect });
        }

        private static string ErrorXml(string code)
        {
            // Only Code varies; Message is fixed, and the namespace is the one the Azure error
            // body uses.
            return "<Error xmlns=\"http://schemas.microsoft.com/windowsazure\"><Code>" + code + "</Code><Message>m</Message></Error>";
        }

        [Fact]
        public void SuccessStatus_GivesResponseWithoutError()
        {
            Assert.False(Create(202, null).HasError);
        }

        [Theory]
        [InlineData(404, "ResourceNotFound", AzureErrorCode.ResourceNotFound)]
        [InlineData(409, "conflicterror", AzureErrorCode.ConflictError)]
        [InlineData(307, "TemporaryRedirect", AzureErrorCode.TemporaryRedirect)]
        [InlineData(503, "SomethingNew", AzureErrorCode.Unknown)]
        [InlineData(400, null, AzureErrorCode.Unknown)]
        public void KnownAzureErrorStatus_GivesErrorWithParsedCode(int status, string code, AzureErrorCode expected)
        {
            var response = Create(status, code == null ? "not xml" : ErrorXml(code));

            Assert.True(response.HasError);
            Assert.Equal(expected, response.Error.ErrorCode);
            // RedirectUri is set only when the body parsed; for the "not xml" body it stays null.
            Assert.Equal(code == null ? null : Redirect, response.Error.RedirectUri);
        }

        [Theory]
        [InlineData(401, typeof(AuthenticationException), AuthenticationFailure.NotAuthenticated)]
        [InlineData(407, typeof(AuthenticationException), AuthenticationFailure.MissingProxyCredentials)]
        [InlineData(405, typeof(AuthenticationException), AuthenticationFailure.InsufficientRights)]
        [InlineData(410, typeof(ConfigurationException), ConfigurationFailure.NotFound)]
        [InlineData(408, typeof(CommunicationException), CommunicationFailure.Timeout)]
        [InlineData(504, typeof(CommunicationException), CommunicationFailure.ServerError)]
        [InlineData(501, typeof(CommunicationException), CommunicationFailure.UnexpectedAnswerFromService)]
        [InlineData(301, typeof(CommunicationException), CommunicationFailure.Unknown)]
        [InlineData(418, typeof(UnhandledException), null)]
        public void OtherStatus_ThrowsMappedException(int status, Type exceptionType, object failure)
        {
            // Assert.Throws demands exactly the given type, not a subclass of it.
            var exception = Assert.Throws(exceptionType, () => Create(status, "body"));

            // Failure is read by reflection because each exception type has its own failure enum;
            // the 418 case passes null and skips this check.
            if (failure != null)
                Assert.Equal(failure, exceptionType.GetProperty("Failure").GetValue(exception));
        }
    }
}
