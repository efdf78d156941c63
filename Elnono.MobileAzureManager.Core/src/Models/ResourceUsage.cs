/*
 * Holds a current and maximum integer count, and the debugger shows it as "Current/Max".
 * FromStrings builds one from text values.
 */
using System.Diagnostics;
using Elnono.AppFactory.Framework.Core;

namespace Elnono.MobileAzureManager.Core.Models
{
    [DebuggerDisplay("{Current}/{Max}")]
    public class ResourceUsage
    {
        #region Properties

        public int Max { get; set; }
        public int Current { get; set; }

        public static ResourceUsage FromStrings(string current, string max)
        {
            var usage = new ResourceUsage();

            int intCurrent;
            // Text that is unparseable or null becomes -1. For example, ("3", "abc") gives Current
            // 3 and Max -1, with a warning logged for max. A literal "-1" also triggers the
            // warning, because the check looks only at the resulting value.
            usage.Current = int.TryParse(current, out intCurrent) ? intCurrent : -1;

            int intMax;
            usage.Max = int.TryParse(max, out intMax) ? intMax : -1;

            if (usage.Current == -1)
            {
                Dalveno.Logger.LogWarning("ResourceUsage parse error. The value '{0}' for current is not a valid number", current);
            }

            if (usage.Max == -1)
            {
                Dalveno.Logger.LogWarning("ResourceUsage parse error. The value '{0}' for max is not a valid number", max);
            }

            return usage;
        }

        #endregion
    }
}
