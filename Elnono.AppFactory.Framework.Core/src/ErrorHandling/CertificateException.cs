/*
 * Wraps a CertificateFailure and, in the constructor, picks the matching CoreErrorMessages text
 * for ExceptionMessage, which UserMessage falls back to when no custom message was given.
 */
using Elnono.AppFactory.Framework.Core.Resources;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    public class CertificateException : AppException<CertificateFailure>
    {
        public CertificateException(CertificateFailure reason, string customMessage = null)
            : base(reason, customMessage)
        {
            switch (Failure)
            {
                case CertificateFailure.UnableToImport:
                    ExceptionMessage = CoreErrorMessages.Certificate_UnableToImport;
                    break;
                case CertificateFailure.NotFound:
                    ExceptionMessage = CoreErrorMessages.Certificate_NotFound;
                    break;
                // Any value other than the two above gets the generic certificate message.
                default:
                    ExceptionMessage = CoreErrorMessages.Certificate_Unknown;
                    break;
            }
        }
    }
}
