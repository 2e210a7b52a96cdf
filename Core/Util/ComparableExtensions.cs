using System;

namespace SIMULTAN.Util
{
    /// <summary>
    /// Helper methods for comparable values
    /// </summary>
    public static class ComparableExtensions
    {
        /// <summary>
        /// Returns whether a value lies in a closed interval
        /// </summary>
        /// <param name="min">The lower bound (included)</param>
        /// <param name="max">The upper bound (included)</param>
        /// <returns>True when min &lt;= value &lt;= max</returns>
        public static bool InRange<T>(this T value, T min, T max) where T : IComparable<T>
        {
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }
    }
}
