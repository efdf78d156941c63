/*
 * Declares purchase operations by product id: request a purchase, check licensing and fetch
 * ProductInformation.
 */
using System.Threading.Tasks;

namespace Elnono.AppFactory.Framework.Core.Services
{
    public interface IPurchaseService
    {
        Task RequestProductPurchaseAsync(string productId);

        Task<bool> IsLicensedAsync(string productId);

        Task<ProductInformation> GetProductInformation(string productId);
    }
}
