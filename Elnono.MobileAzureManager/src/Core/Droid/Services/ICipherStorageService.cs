/*
 * Async key-value store for byte arrays, where each value is saved, loaded or removed by a string
 * key.
 */
using System.Threading.Tasks;

namespace Elnono.MobileAzureManager.Core.Droid.Services
{
    public interface ICipherStorageService
    {
        Task SaveValueAsync(string key, byte[] value);
        Task RemoveValueAsync(string key);
        Task<byte[]> LoadValueAsync(string key);
    }
}
