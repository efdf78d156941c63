/*
 * Estimates a virtual machine's hourly price from two JSON tables embedded in the assembly, which
 * the constructor loads once. A price request walks the price table from operating system to tier
 * to size to region. It falls back to West US and to Windows when the exact region or system has
 * no entry. It then adds software surcharges for SQL Server, BizTalk and Oracle images, worked out
 * from the source image name. The dollar total is converted with a rate from the currency table,
 * and a positive result is raised to at least 0.001; unmatched input yields 0 with a logged
 * warning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Models;
using Newtonsoft.Json;
using Environment = System.Environment;

namespace Elnono.MobileAzureManager.Core.Services
{
    using Elnono.MobileAzureManager.Core.Models.HtmlPriceDict;

    public class HtmlAzurePriceService : IAzurePriceService
    {
        /// <summary>
        /// Used when the VM's own location or operating system has no entry in the price table.
        /// </summary>
        private const string DefaultRegion = "West US";
        private const string DefaultSystem = "Windows";
        private const string VmTierBasic = "Basic";
        private const string VmTierSusePremium = "SUSE";
        /// <summary>
        /// Matched case-insensitively against the source image name; a match puts the VM in the
        /// SUSE tier ahead of the Basic/Standard choice.
        /// </summary>
        private const string VmTierSusePremiumRegex = "suse-([a-z0-9-]*)priority";
        private const string VmTierStandard = "Standard";
        /// <summary>
        /// Edition labels matched as suffixes of the software entries' Region strings, and as
        /// "-Label" inside the image name.
        /// </summary>
        private const string SqlregionEnterprise = "Enterprise";
        private const string SqlregionStandard = "Standard";
        private const string SqlregionWeb = "Web";
        private const string BizztalkregionStandard = "Standard";
        private const string BizztalkregionEnterprise = "Enterprise";
        private const string VmImageSqlServer = "SQL-Server";
        private const string VmImageBizTalk = "BizTalk";
        private const string VmImageOracleDatabase = "Oracle-Database";
        private const string VmImageWebLogic = "WebLogic";
        private const string VmImageJava = "JDK";
        private const string VersionSuffixSe = "-SE";
        private const string VersionSuffixEe = "-EE";

        /// <summary>
        /// Nested price table: each System holds Tiers, each Tier holds Sizes, and each Size holds
        /// RegionPrices. Software surcharges use System entries in this same list, looked up by
        /// name.
        /// </summary>
        private readonly IList<System> _priceDict;
        /// <summary>
        /// Conversion factors from dollars, keyed by the currency's ToString() text.
        /// </summary>
        private readonly CurrencyDict _currencyDict;

        /// <summary>
        /// Either load failing makes the constructor throw ConfigurationException, so an instance
        /// always has both tables.
        /// </summary>
        public HtmlAzurePriceService()
        {
            _priceDict = GetRes<IList<System>>("HtmlAzurePriceDict.json");
            _currencyDict = GetRes<CurrencyDict>("AzureCurrency.json");
        }

        /// <summary>
        /// Finds the one manifest resource whose name ends with filename, ignoring case, and
        /// deserializes it as T. Having none or more than one, or any read or JSON error, is logged
        /// and rethrown as ConfigurationException.
        /// </summary>
        private static T GetRes<T>(String filename)
        {
            try
            {
                var assembly = typeof(HtmlAzurePriceService).GetTypeInfo().Assembly;
                var resources = assembly.GetManifestResourceNames();
                var matchingResources = resources.Where(x => x.EndsWith(filename, StringComparison.CurrentCultureIgnoreCase)).ToArray();
                if (!matchingResources.Any())
                    throw new Exception(string.Format("Resource ending with {0} not found.", filename));
                if (matchingResources.Count() > 1)
                    throw new Exception(string.Format("Multiple resources ending with {0} found: {1}{2}", filename,
                        Environment.NewLine,
                        string.Join(Environment.NewLine, matchingResources)));
                // Single() is safe here because the checks above leave exactly one match.
                using (var stream = assembly.GetManifestResourceStream(matchingResources.Single()))
                using (var reader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    var serializer = new JsonSerializer();

                    return serializer.Deserialize<T>(jsonReader);
                }

            }
            catch (Exception ex)
            {
                Dalveno.Logger.LogCritical(ex, "HtmlAzurePriceService: GetRes -> Exception trying to load file '{0}' as '{1}'!!", filename, typeof(T));
                throw new ConfigurationException(ConfigurationFailure.MissingParameter, null);
            }

        }

        public double GetPrice(VirtualMachine virtualMachine)
        {
            return GetPrice(virtualMachine, (Currency)null);
        }

        /// <summary>
        /// Only the language code "de" selects euros; null or any other code prices in dollars.
        /// </summary>
        public double GetPrice(VirtualMachine virtualMachine, string twoLetterIsoLanguageName)
        {
            Currency currency = (twoLetterIsoLanguageName != null && twoLetterIsoLanguageName == "de") ? Currency.EUR : Currency.USD;
            return GetPrice(virtualMachine, currency);
        }

        /// <summary>
        /// Returns 0 for stopped or failed instances and for VMs missing location, size or OS. It
        /// also returns 0 when a lookup step or the currency conversion finds no entry; each lookup
        /// step logs which stage failed.
        /// </summary>
        public double GetPrice(VirtualMachine virtualMachine, Currency currency)
        {
            if (!VerifyArguments(virtualMachine))
                return 0;

            var os = GetOperatingSystem(virtualMachine);
            if (os == null)
                return LogWarningReturnZero(virtualMachine.OperatingSystem, "OperatingSystem");

            if (virtualMachine.Size == null)
                return LogWarningReturnZero(virtualMachine.Size, "Tier");

            var vmTier = ParseVmTier(virtualMachine);

            // The tier name from ParseVmTier must equal a TierType of the chosen OS, ignoring
            // case.
            var tier = GetTier(os, vmTier);

            if (tier == null)
                return LogWarningReturnZero(virtualMachine.Size, "Tier");

            var size = GetSize(virtualMachine, tier);

            if (size == null)
                return LogWarningReturnZero(virtualMachine.Size, "Size");

            var regionPrice = GetRegionPrice(virtualMachine, size);
            if (virtualMachine.Location == null || regionPrice == null)
                return LogWarningReturnZero(virtualMachine.Location, "Region");

            double hourlyInstanceRate = regionPrice.Price;

            //If you want to add Software into the accounting, do it here. 

            double additionalPrice = GetAdditionalPrice(virtualMachine);
            // Surcharges are in dollars like the base rate, so they are added before conversion.
            double priceOrig = hourlyInstanceRate + additionalPrice;

            // hourlyInstanceRate is reused as the out value and now holds the converted price.
            if (GetPrice(currency, priceOrig, out hourlyInstanceRate))
            {
                return ApplyCustomPriceRules(hourlyInstanceRate);
            }

            return LogWarningReturnZero(currency.ToString(), "Price");
        }

        /// <summary>
        /// Only positive prices below 0.001 change: 0.0004 becomes 0.001, while 0 and 0.002 pass
        /// through unchanged.
        /// </summary>
        private static double ApplyCustomPriceRules(double price)
        {
            //According to microsoft documentation that's the smalles amount
            return ((price < 0.001) && (price > 0)) ? 0.001 : price;
        }

        /// <summary>
        /// Every check runs even after one fails, so all missing fields are logged in one call;
        /// only a null VM returns at once.
        /// </summary>
        private static bool VerifyArguments(VirtualMachine virtualMachine)
        {
            bool resultValue = true;
            if (virtualMachine == null)
            {
                Dalveno.Logger.LogWarning("HtmlAzurePriceService: VerifyArguments - Virtual Machine has to be set.");
                return false;
            }

            // A deallocated or failed-start machine counts as costing nothing, so the caller
            // returns 0 without a warning.
            if (DoesMachineGenerateNoCosts(virtualMachine))
            {
                Dalveno.Logger.LogVerbose("HtmlAzurePriceService: VerifyArguments - Instance is not running. Status is '{0}'.", virtualMachine.InstanceStatus);
                resultValue = false;
            }

            if (string.IsNullOrWhiteSpace(virtualMachine.Location))
            {
                Dalveno.Logger.LogWarning("HtmlAzurePriceService: VerifyArguments - Virtual Machine Location has to be set.");
                resultValue = false;
            }

            if (string.IsNullOrWhiteSpace(virtualMachine.Size))
            {
                Dalveno.Logger.LogWarning("HtmlAzurePriceService: VerifyArguments - Virtual Machine Size has to be set.");
                resultValue = false;
            }

            if (string.IsNullOrWhiteSpace(virtualMachine.OperatingSystem))
            {
                Dalveno.Logger.LogWarning("HtmlAzurePriceService: VerifyArguments - Virtual Machine OperatingSystem has to be set.");
                resultValue = false;
            }

            return resultValue;
        }

        private static bool DoesMachineGenerateNoCosts(VirtualMachine vm)
        {
            return ((vm.InstanceStatus == InstanceStatus.StoppedDeallocated) ||
                    (vm.InstanceStatus == InstanceStatus.FailedStartingRole));
        }

        /// <summary>
        /// Each surcharge is 0 when the image name does not name that product, so an ordinary VM
        /// adds nothing.
        /// </summary>
        private double GetAdditionalPrice(VirtualMachine virtualMachine)
        {
            return GetPriceForSqlServer(virtualMachine) + GetPriceForBizztalk(virtualMachine) +
                   GetPriceForOracle(virtualMachine);
        }

        /// <summary>
        /// A null currency or USD keeps the dollar price. Any other currency is multiplied by its
        /// factor: 0.10 with a factor of 0.9 gives 0.09. An unknown currency returns false with 0.
        /// </summary>
        private bool GetPrice(Currency currency, double dollarPrice, out double calculatedprice)
        {
            if ((currency == null) || (currency == Currency.USD))
            {
                calculatedprice = dollarPrice;
                return true;
            }

            if (_currencyDict.ContainsKey(currency.ToString()))
            {
                calculatedprice = dollarPrice * (_currencyDict[currency.ToString()].Conversion);
                return true;
            }

            calculatedprice = 0;
            return false;

        }

        /// <summary>
        /// Matches the VM location ignoring case. Without a match, it uses the West US price for
        /// the same size, which may still be null.
        /// </summary>
        private static RegionPrice GetRegionPrice(VirtualMachine virtualMachine, Size size)
        {
            var regionPrice =
                size.RegionPrices.FirstOrDefault(rp => rp.Region.Equals(virtualMachine.Location, StringComparison.OrdinalIgnoreCase));

            // ReSharper disable once InvertIf
            if (regionPrice == null)
            {
                regionPrice =
                    size.RegionPrices.FirstOrDefault(rp => rp.Region.Equals(DefaultRegion, StringComparison.OrdinalIgnoreCase));
            }

            return regionPrice;
        }

        /// <summary>
        /// Takes the first Size, in JSON order, whose SizeType is a suffix of the VM size name.
        /// Order matters when one SizeType ends another.
        /// </summary>
        private static Size GetSize(VirtualMachine virtualMachine, Tier tier)
        {
            return tier.Sizes.FirstOrDefault(s => virtualMachine.Size.EndsWith(s.SizeType, StringComparison.OrdinalIgnoreCase));
        }

        private static Tier GetTier(System system, string vmTier)
        {
            return system.Tiers.FirstOrDefault(t => t.TierType.Equals(vmTier, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Unlike GetSystem, falls back to the Windows entry when the OS name has no exact match.
        /// </summary>
        private System GetOperatingSystem(VirtualMachine virtualMachine)
        {
            var os = _priceDict.FirstOrDefault(s => s.SystemType.Equals(virtualMachine.OperatingSystem, StringComparison.OrdinalIgnoreCase));

            // ReSharper disable once InvertIf
            if (os == null)
            {
                os = _priceDict.FirstOrDefault(s => s.SystemType.Equals(DefaultSystem, StringComparison.OrdinalIgnoreCase));
            }
            return os;
        }

        /// <summary>
        /// Size must be non-null here; both callers check it first. The SUSE image test wins over
        /// the size prefix.
        /// </summary>
        private static string ParseVmTier(VirtualMachine virtualMachine)
        {
            if ((virtualMachine.SourceImageName != null) &&
                (Regex.IsMatch(virtualMachine.SourceImageName, VmTierSusePremiumRegex, RegexOptions.IgnoreCase)))
            {
                return VmTierSusePremium;
            }

            if (virtualMachine.Size.StartsWith(VmTierBasic, StringComparison.OrdinalIgnoreCase))
                return VmTierBasic;

            return VmTierStandard;
        }

        /// <summary>
        /// A null value is written as NULL so the warning still shows which stage failed.
        /// </summary>
        private static double LogWarningReturnZero(string value, string errorOnOpertaion)
        {
            Dalveno.Logger.LogWarning(
                string.Format("HtmlAzurePriceService: GetPrice -> Could not find dictionary entry for value '{0}' on operation '{1}'",
                    value ?? "NULL", errorOnOpertaion));
            return 0;
        }

        /// <summary>
        /// Adds up every Oracle component price found (Java, database, WebLogic) from the "Oracle
        /// Software" system's matching size.
        /// </summary>
        private double GetPriceForOracle(VirtualMachine virtualMachine)
        {
            if ((virtualMachine == null) || String.IsNullOrEmpty(virtualMachine.SourceImageName)) return 0;
            var image = virtualMachine.SourceImageName;
            var size = GetSizeForSystem(virtualMachine, "Oracle Software");
            if (size == null) return 0;

            var prices = GetOracleRegionPrices(image, size);
            if ((prices == null) || (prices.Count < 1)) return 0;
            return prices.Sum(regionPrice => regionPrice.Price);
        }

        /// <summary>
        /// Expects the list from Regex.Split with a capturing group, where each matched keyword is
        /// followed by the text after it. The element after the keyword therefore holds its version
        /// and edition; no keyword gives an empty string.
        /// </summary>
        private static string GetTemplateVersion(IList<String> templates, string serverImageType)
        {
            for (var i = 0; i < templates.Count; i++)
            {
                if (templates[i] == serverImageType)
                {
                    return templates[i + 1];
                }
            }

            return String.Empty;
        }

        private IList<RegionPrice> GetOracleRegionPrices(string image, Size size)
        {
            //  0cf81965c7ea45a4a3efdc8f9a382fa2__Oracle-Database-EE-12.1.0.2-Author-16_11_03
            var regexStrip = Regex.Match(image, @"^([a-f0-9]{32}__)(.*)$");
            // The capturing group keeps the keywords in the split result. A stripped name
            // "Oracle-Database-EE-12.1" gives "", "Oracle-Database", "-EE-12.1". Without the
            // 32-hex prefix, Groups[2] is empty and the split yields one element.
            var templates = Regex.Split(regexStrip.Groups[2].Value,
                $"({VmImageJava}|{VmImageOracleDatabase}|{VmImageWebLogic})");

            // One element means no known Oracle product appears in the name.
            if (templates.Count() <= 1) return null;

            var result = new List<RegionPrice>();

            var regionPrice = GetJavaRegionPrice(size, templates);
            if (regionPrice != null)
            {
                result.Add(regionPrice);
            }

            var regionPrice2 = GetOracleDbRegionPrice(size, templates);
            if (regionPrice2 != null)
            {
                result.Add(regionPrice2);
            }

            var regionPrice3 = GetOracleWebRegionPrice(size, templates);
            if (regionPrice3 != null)
            {
                result.Add(regionPrice3);
            }

            return result;
        }

        /// <summary>
        /// The edition is read from the text after "WebLogic": "-SE" is checked before "-EE".
        /// Region holds the component label here, not a location.
        /// </summary>
        private static RegionPrice GetOracleWebRegionPrice(Size size, IList<string> templates)
        {
            string type;
            string version = GetTemplateVersion(templates, VmImageWebLogic);
            if (!String.IsNullOrEmpty(version))
            {
                if (version.Contains(VersionSuffixSe))
                {
                    type = "Oracle Weblogic Server (SE)";
                    return size.RegionPrices.FirstOrDefault(rp => rp.Region.Equals(type));
                }

                if (version.Contains(VersionSuffixEe))
                {
                    type = "Oracle Weblogic Server (EE)";
                    return size.RegionPrices.FirstOrDefault(rp => rp.Region.Equals(type));
                }
            }
            return null;
        }

        private static RegionPrice GetOracleDbRegionPrice(Size size, IList<string> templates)
        {
            string type;
            // With "-EE-12.1" after the keyword, "-SE" fails, "-EE" matches, and the "Oracle
            // Database (EE)" price is returned.
            string version = GetTemplateVersion(templates, VmImageOracleDatabase);
            if (!String.IsNullOrEmpty(version))
            {
                if (version.Contains(VersionSuffixSe))
                {
                    type = "Oracle Database (SE)";
                    return size.RegionPrices.FirstOrDefault(rp => rp.Region.Equals(type));
                }

                if (version.Contains(VersionSuffixEe))
                {
                    type = "Oracle Database (EE)";
                    return size.RegionPrices.FirstOrDefault(rp => rp.Region.Equals(type));
                }
            }

            return null;
        }

        /// <summary>
        /// Any text after "JDK" is enough; the version is not inspected, and the first Region
        /// starting with "Java" is used.
        /// </summary>
        private static RegionPrice GetJavaRegionPrice(Size size, IList<string> templates)
        {
            string version;
            version = GetTemplateVersion(templates, VmImageJava);
            if (String.IsNullOrEmpty(version)) return null;
            return size.RegionPrices.FirstOrDefault(rp => rp.Region.StartsWith("Java"));
        }

        private double GetPriceForBizztalk(VirtualMachine virtualMachine)
        {
            if ((virtualMachine == null) || string.IsNullOrEmpty(virtualMachine.SourceImageName)) return 0;
            string image = virtualMachine.SourceImageName;
            if (!image.Contains(VmImageBizTalk)) return 0;

            // The name must equal the "BizzTalk Server" system entry, ignoring case.
            var size = GetSizeForSystem(virtualMachine, "BizzTalk Server");
            if (size == null) return 0;

            var p3 = GetBizztalkRegionPrice(image, size);
            return p3?.Price ?? 0;
        }

        private double GetPriceForSqlServer(VirtualMachine virtualMachine)
        {
            if ((virtualMachine == null) || string.IsNullOrEmpty(virtualMachine.SourceImageName)) return 0;
            string image = virtualMachine.SourceImageName;
            if (!image.Contains(VmImageSqlServer)) return 0;

            var size = GetSizeForSystem(virtualMachine, "Sql Server");
            if (size == null) return 0;

            var p2 = GetSqlRegionPrice(image, size);
            return  p2?.Price ?? 0;
        }

        /// <summary>
        /// Uses the same tier and size matching as the base price, but against a software system
        /// entry. There is no Windows fallback, so an unknown name gives null.
        /// </summary>
        private Size GetSizeForSystem(VirtualMachine virtualMachine, string systemName)
        {
            var system = GetSystem(systemName);
            if (system == null || virtualMachine.Size == null) return null;
            var vmTier = ParseVmTier(virtualMachine);
            var tier = GetTier(system, vmTier);
            return tier != null ? GetSize(virtualMachine, tier) : null;
        }

        private static RegionPrice GetBizztalkRegionPrice(string image, Size size)
        {
            // "-Standard" is tested before "-Enterprise", so an image naming both is priced as
            // Standard.
            if (image.Contains($"-{BizztalkregionStandard}"))
                return size.RegionPrices.FirstOrDefault(r => r.Region.EndsWith(BizztalkregionStandard));
            if (image.Contains($"-{BizztalkregionEnterprise}"))
                return size.RegionPrices.FirstOrDefault(r => r.Region.EndsWith(BizztalkregionEnterprise));
            return null;
        }

        /// <summary>
        /// Editions are tested in the order Web, Standard, Enterprise, and the first one in the
        /// image name decides. The price is the first RegionPrice whose label ends with that
        /// edition.
        /// </summary>
        private static RegionPrice GetSqlRegionPrice(string image, Size size)
        {
            if (image.Contains($"-{SqlregionWeb}"))
                return size.RegionPrices.FirstOrDefault(r => r.Region.EndsWith(SqlregionWeb));
            if (image.Contains($"-{SqlregionStandard}"))
                return size.RegionPrices.FirstOrDefault(r => r.Region.EndsWith(SqlregionStandard));
            if (image.Contains($"-{SqlregionEnterprise}"))
                return size.RegionPrices.FirstOrDefault(r => r.Region.EndsWith(SqlregionEnterprise));
            return null;
        }

        /// <summary>
        /// Exact name match ignoring case; returns null rather than a default system.
        /// </summary>
        private System GetSystem(string systemName)
        {
            return _priceDict.FirstOrDefault(s => s.SystemType.Equals(systemName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
