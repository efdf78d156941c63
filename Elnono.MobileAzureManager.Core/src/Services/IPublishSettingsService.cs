/*
 * Contract to start publish-settings or certificate imports and to remove a subscription's
 * settings, reporting success.
 */
using System.Threading.Tasks;

namespace Elnono.MobileAzureManager.Core.Services
{
    public interface IPublishSettingsService
    {
        Task StartPublishSettingsImportAsync();
        Task<bool> RemovePublishSettingsAsync(string subscriptionId);
        Task StartNewCertificateImportProcedure();
    }
}
