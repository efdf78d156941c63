/*
 * Holds price data as a tree: a System lists Tiers, a Tier lists Sizes, and a Size lists a price
 * per region.
 */
using System.Collections.Generic;

namespace Elnono.MobileAzureManager.Core.Models.HtmlPriceDict
{
    /// <summary>
    /// Inside this namespace the name System means this class, so references to the System
    /// namespace here need global::.
    /// </summary>
    public class System    
    {
        public string SystemType { get; set; }
        public List<Tier> Tiers { get; set; }
    }

    public class Tier
    {
        public string TierType { get; set; }
        public List<Size> Sizes { get; set; }

    }

    public class Size
    {
        public string SizeType { get; set; }
        public List<RegionPrice> RegionPrices { get; set; }
    }

    public class RegionPrice
    {
        public string Region { get; set; }
        public double Price { get; set; }
    }
}
