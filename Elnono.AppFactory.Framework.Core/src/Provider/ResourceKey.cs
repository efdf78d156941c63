/*
 * Holds one resource key string per platform: Touch, WinRT and Droid.
 */
namespace Elnono.AppFactory.Framework.Core.Provider
{
    public struct ResourceKey
    {
        public string Touch { get; set; }
        public string WinRT { get; set; }
        public string Droid { get; set; }
    }

}
