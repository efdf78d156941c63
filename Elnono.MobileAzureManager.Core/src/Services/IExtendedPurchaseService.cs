/*
 * Purchase contract adding product names, trial days left, voucher redemption and pro checks to
 * restore and base purchases; IsProStatus is synchronous, the other added methods async.
 */
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Services;

namespace Elnono.MobileAzureManager.Core.Services
{
    public interface IExtendedPurchaseService : IRestorePurchaseService, IPurchaseService
    {
        string ProVersion { get; }
        string ProVersionVoucher { get; }
        Task<PurchaseStatus> GetPurchaseStatusAsync();
        Task<int> TrialPeriodDaysLeftAsync();
        Task<bool> RedeemVoucherAsync(string email, string code);
        Task<bool> CanUseProFeaturesAsync();
        bool IsProStatus(PurchaseStatus purchaseStatus);
    }
}
