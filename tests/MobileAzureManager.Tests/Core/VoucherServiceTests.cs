/*
 * Checks that VoucherService derives a voucher from an email address and accepts it back only for
 * the same address, compared without regard to case, and that blank or missing inputs are refused.
 */
using Elnono.MobileAzureManager.Core.Services;
using Xunit;

namespace MobileAzureManager.Tests.Core
{
    public class VoucherServiceTests
    {
        [Theory]
        [InlineData("Jane.Doe@contoso.test", "jane.doe@CONTOSO.test", true)]
        [InlineData("jane.doe@contoso.test", "john.doe@contoso.test", false)]
        [InlineData("ab@c", "ab@c", true)]
        public void GeneratedVoucher_VerifiesOnlyForItsEmail_IgnoringCase(string issuedFor, string redeemedBy, bool expected)
        {
            var service = new VoucherService();
            var voucher = service.GenerateVoucher(issuedFor);

            // The voucher length is the email length capped at five, so "ab@c" gives a 4-character
            // voucher and longer addresses give 5.
            Assert.Equal(System.Math.Min(5, issuedFor.Length), voucher.Length);
            Assert.Equal(expected, service.VerifyVoucher(redeemedBy, voucher.ToLowerInvariant()));
        }

        [Theory]
        [InlineData(" ", "")]
        [InlineData(" ", "x")]
        [InlineData(null, "ABCDE")]
        [InlineData("jane@contoso.test", "")]
        [InlineData("jane@contoso.test", null)]
        public void VerifyVoucher_RejectsMissingEmailOrVoucher(string email, string voucher)
        {
            Assert.False(new VoucherService().VerifyVoucher(email, voucher));
        }
    }
}
