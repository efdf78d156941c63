/*
 * Shared string keys for tile navigation and quick access.
 */
namespace Elnono.MobileAzureManager.Core.Utils
{
    public static class Constants
    {
        public const string TileNavigationKey = "tileNavigation";
        public const string QuickAccessKey = "quickAccess";
    }
}
