using System;
using System.Security.Cryptography;
using System.Text;

namespace Elnono.MobileAzureManager.Core.Services
{
    public class VoucherService : IVoucherService
    {
        /// <summary>
        /// Zero or negative values make GenerateVoucher return an empty string, which VerifyVoucher
        /// always rejects.
        /// </summary>
        private int _voucherLength = 5;

        /// <summary>
        /// Set voucher length. Longer vouchers are more secure but make longer copy/paste.
        /// </summary>
        public int VoucherLength
        {
            get
            {
                return _voucherLength;
            }
            set
            {
                _voucherLength = value;
            }
        }

        public string GenerateVoucher(string email)
        {
            // Fail fast. Do not generate vouchers for invalid email addresses.
            if (String.IsNullOrWhiteSpace(email))
            {
                return "";
            }
            
            // Base64 encode the lowercased email address. That avoids bad characters.
            string emailBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(email.ToLower()));

            // Grab string together...
            var voucher = new StringBuilder();
            // An email shorter than VoucherLength yields a voucher only as long as the email.
            for (int i = 1; i <= Math.Min(VoucherLength,email.Length); i++)
            {
                // Samples the Base64 text at evenly spaced indices. For a 10-character email and
                // length 5, these are 2, 4, 6, 8 and 10.
                voucher.Append( emailBase64[(int)Math.Floor(email.Length / (double)VoucherLength * i)] );
            }

            return voucher.ToString();
        }

        public bool VerifyVoucher(string email, string voucher)
        {
            // Fail fast. Do not verify vouchers for invalid email addresses.
            if (String.IsNullOrEmpty(email) || String.IsNullOrEmpty(voucher))
            {
                return false;
            }

            // Is it mine?
            return String.Equals(GenerateVoucher(email), voucher, StringComparison.OrdinalIgnoreCase);
        }
    }
}
