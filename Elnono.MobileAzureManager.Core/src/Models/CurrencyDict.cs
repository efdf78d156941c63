/*
 * Maps string keys to currency records that hold a name, locale, glyph, conversion factor and
 * tiered commitment bounds. It adds no members beyond those of Dictionary.
 */
namespace Elnono.MobileAzureManager.Core.Models
{
    using System.Collections.Generic;

    public class CurrencyDict : Dictionary<string, CurrencyDict.Currency>
    {
        /// <summary>
        /// This nested Currency is a separate type from Models.Currency. Inside CurrencyDict the
        /// name refers to this one.
        /// </summary>
        public class Currency
        {
            public string Name { get; set;}
            public string Locale { get; set; }
            public string Glyph { get; set; }
            public double Conversion { get; set; }
            public CommitmentBase CommitmentBase { get; set; }

        }
        public class CommitmentBase
        {
            public double FirstTierLow { get; set; }
            public double FirstTierHigh { get; set; }
            public double SecondTierLow { get; set; }
            public double SecondTierHigh { get; set; }
            public double ThirdTierLow { get; set; }
        }
    }
}
