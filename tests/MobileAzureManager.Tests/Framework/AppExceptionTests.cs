/*
 * Checks that each AppException subclass turns its failure kind into a fixed user-facing text,
 * that kinds without their own text fall back to a generic one, and that a text given to the
 * constructor overrides the kind's text.
 */
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Xunit;

namespace MobileAzureManager.Tests.Framework
{
    public class AppExceptionTests
    {
        /// <summary>
        /// NotFound404 and UnhandledException share the same generic text, and the last row shows a
        /// constructor message winning over the Timeout kind's own text.
        /// </summary>
        public static TheoryData<AppException, string> Cases => new TheoryData<AppException, string>
        {
            { new CommunicationException(CommunicationFailure.NoInternet), "Keine Internet-Verbindung." },
            { new CommunicationException(CommunicationFailure.NotFound404), "Unbekannter Fehler" },
            { new AuthenticationException(AuthenticationFailure.ProxyAuthenticationRequired), "Zugangsdaten für Proxy fehlen." },
            { new ConfigurationException(ConfigurationFailure.InvalidServiceUrl), "Konfigurationsfehler: Verbindung unmöglich, falsche URL." },
            { new DataException(DataFailure.NotFound), "Daten für <Typ> existieren nicht." },
            { new CertificateException(CertificateFailure.NotFound), "Zertifikat wurde nicht gefunden." },
            { new PurchaseException(PurchaseFailure.ProductNotFound), "Fehler beim Einkauf." },
            { new UnhandledException(), "Unbekannter Fehler" },
            { new CommunicationException(CommunicationFailure.Timeout, "custom text"), "custom text" },
        };

        [Theory]
        [MemberData(nameof(Cases))]
        public void UserMessage_ComesFromTheFailureKind(AppException exception, string expected)
        {
            Assert.Equal(expected, exception.UserMessage);
        }
    }
}
