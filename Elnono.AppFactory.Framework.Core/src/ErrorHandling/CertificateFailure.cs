/*
 * Lists two certificate failure reasons: import failed or certificate not found.
 */
using Elnono.AppFactory.Framework.Core.Provider;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    public enum CertificateFailure
    {
        UnableToImport,

        NotFound
    }
}
