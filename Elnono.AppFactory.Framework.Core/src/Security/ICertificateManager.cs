/*
 * Declares async import of a PFX into a store under a key, and loading or removing the certificate
 * by that same key.
 */
using System.Threading.Tasks;

namespace Elnono.AppFactory.Framework.Core.Security
{
    public interface ICertificateManager
    {
        Task ImportCertFromPfxToStoreAsync(string pfx, string key);

        Task<ICertificate> LoadCertFromStoreAsync(string key);

        Task RemoveCertFromStoreAsync(string key);
    }
}
