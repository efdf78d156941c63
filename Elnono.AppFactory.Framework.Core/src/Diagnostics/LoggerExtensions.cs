/*
 * Replaces a string with the decimal text of its GetHashCode value.
 */
namespace Elnono.AppFactory.Framework.Core.Diagnostics
{
    public static class LoggerExtensions
    {
        public static string ToPrivateData(this string arg)
        {
            return (arg).GetHashCode().ToString();
        }
    }
}
