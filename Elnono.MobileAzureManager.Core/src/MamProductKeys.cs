namespace Elnono.MobileAzureManager.Core
{
    using Cirrious.CrossCore;
    using Services;

    /// <summary>
    /// Holder for in-app product keys.
    /// </summary>
    public class MamProductKeys
    {
        /// <summary>
        /// The purchase service.
        /// </summary>
        private static readonly IExtendedPurchaseService PurchaseService = Mvx.Resolve<IExtendedPurchaseService>();

        /// <summary>
        /// Gets the pro version key.
        /// </summary>
        /// <value>
        /// The pro version.
        /// </value>
        public static string ProVersion => PurchaseService != null ? PurchaseService.ProVersion : string.Empty;

        /// <summary>
        /// The purchase service is resolved once, in the static initializer, so it must be
        /// registered with Mvx before this class is first touched. If the resolved service is null,
        /// both keys return an empty string.
        /// </summary>
        public static string ProVersionVoucher => PurchaseService != null ? PurchaseService.ProVersionVoucher : string.Empty;
    }
}
