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
        // Other names the callers use for the members above.
        FreeVersionEnded = Free,
        TrialPeriod = Trial,
        ProVersion = Pro,
        ProVersionVoucher = ProVoucher,
        Voucher = ProVoucherCustom,
    }
}
