namespace Elnono.MobileAzureManager.Core.Services
{
    /// <summary>
    /// Free is 0 and so is the default.
    /// </summary>
    public enum PurchaseStatus
    {
        Free,
        Trial,
        Pro,
        ProVoucher,
        ProVoucherCustom,
    }
}
