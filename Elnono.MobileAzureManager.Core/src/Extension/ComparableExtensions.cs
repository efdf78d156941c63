namespace Elnono.MobileAzureManager.Core.Extension
{
    using System;

    /// <summary>
    /// Contains convenient methods for <see cref="IComparable{T}"/> and <see cref="IComparable"/> classes and the inheriting types.
    /// </summary>
    public static class ComparableExtensions
    {
        /// <summary>
        /// Limits the <see cref="IComparable{T}"/> by a minimum and a maximum.
        /// </summary>
        public static T Limit<T>(this T value, T minValue, T maxValue) 
            where T : IComparable
        {
            // CompareTo is tested against the sign, so a type whose CompareTo returns any
            // negative or positive value is limited as well. With bounds 0 and 10, a value of 12
            // gives 10.
            if (value.CompareTo(minValue) < 0)
            {
                return minValue;
            }

            return value.CompareTo(maxValue) > 0 ? maxValue : value;
        }

        /// <summary>
        /// Limits the <see cref="IComparable{T}"/> by a minimum.
        /// </summary>
        public static T Limit<T>(this T value, T minValue)
            where T : IComparable
        {
            // Only the lower bound applies here; the value is never capped from above.
            return value.CompareTo(minValue) < 0 ? minValue : value;
        }
    }
}
