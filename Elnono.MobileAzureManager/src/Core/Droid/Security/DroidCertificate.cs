/*
 * Wraps an X509Certificate2 as an ICertificate; the REST client casts Original back to
 * X509Certificate2 when attaching it.
 */
using System.Security.Cryptography.X509Certificates;
using Elnono.AppFactory.Framework.Core.Security;

namespace Elnono.MobileAzureManager.Core.Droid.Security
{
    public class DroidCertificate : ICertificate
    {
        public DroidCertificate(X509Certificate2 x509Certificate2)
        {
            Original = x509Certificate2;
        }

        public object Original
        {
            get; private set;
        }
    }
}
