namespace Elnono.MobileAzureManager.Core.Services
{
    /// <summary>
    /// Defines a service for teh creation and the validation of vouchers.
    /// </summary>
    public interface IVoucherService
    {
        /// <summary>
        /// Generates a voucher.
        /// </summary>
        /// <param name="email">The email to be associated with this voucher.</param>
        /// <returns>A voucher for the given email.</returns>
        string GenerateVoucher(string email);

        /// <summary>
        /// Verifies the given voucher.
        /// </summary>
        /// <param name="email">The email to be associated with this voucher.</param>
        /// <param name="voucher">The voucher.</param>
        /// <returns>True if the voucher is valid, false otherwise.</returns>
        bool VerifyVoucher(string email, string voucher);
    }
}
