/*
 * Adds to IPurchaseService an async restore that reports success as a bool.
 */
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Services;

namespace Elnono.MobileAzureManager.Core.Services
{
    public interface IRestorePurchaseService : IPurchaseService
    {
        Task<bool> RestoreAsync();
    }
}
