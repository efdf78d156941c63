/*
 * Represents a currency as a code string. The constructor is private, so the static fields here
 * are the only instances, and ToString returns the code: EUR.ToString() gives "EUR". Equals is not
 * overridden, so two references are equal only when they point to the same field's instance.
 */
namespace Elnono.MobileAzureManager.Core.Models
{
    public class Currency
    {
        /// <summary>
        /// We have a bunch of currencies to be used during runtime
        /// </summary>
        public static Currency USD = new Currency("USD");
        public static Currency CAD = new Currency("CAD");
        public static Currency GBP = new Currency("GBP");
        public static Currency DKK = new Currency("DKK");
        public static Currency EUR = new Currency("EUR");
        public static Currency NOK = new Currency("NOK");
        public static Currency SEK = new Currency("SEK");
        public static Currency CHF = new Currency("CHF");
        public static Currency JPY = new Currency("JPY");
        public static Currency AUD = new Currency("AUD");
        public static Currency NZD = new Currency("NZD");
        public static Currency KRW = new Currency("KRW");
        public static Currency RUB = new Currency("RUB");
        public static Currency ZAR = new Currency("ZAR");
        public static Currency TRY = new Currency("TRY");
        public static Currency SAR = new Currency("SAR");
        public static Currency ARS = new Currency("ARS");
        public static Currency IDR = new Currency("IDR");
        public static Currency TWD = new Currency("TWD");
        public static Currency BRL = new Currency("BRL");
        public static Currency HKD = new Currency("HKD");
        public static Currency INR = new Currency("INR");
        public static Currency MXN = new Currency("MXN");
        public static Currency MYR = new Currency("MYR");

        private readonly string _currency;

        private Currency(string currency)
        {
            _currency = currency;
        }

        /// <summary>
        /// The field is private, so this method is the only way to get the code text for display or
        /// lookups.
        /// </summary>
        public override string ToString()
        {
            return _currency;
        }
    }
}
