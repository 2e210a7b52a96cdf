using System.Globalization;

namespace SIMULTAN.Util
{
    /// <summary>
    /// Helper methods for showing numbers to the user
    /// </summary>
    public static class NumberUtils
    {
        /// <summary>
        /// Formats a number for display in the current culture. NaN and the infinities get readable texts
        /// instead of the culture's symbols.
        /// </summary>
        /// <param name="value">The number</param>
        /// <param name="format">A .NET numeric format string, e.g. "F3"</param>
        public static string ToDisplayString(this double value, string format)
        {
            if (double.IsNaN(value))
                return "NaN";
            if (double.IsPositiveInfinity(value))
                return "\u221E";
            if (double.IsNegativeInfinity(value))
                return "-\u221E";

            return value.ToString(format, CultureInfo.CurrentCulture);
        }
    }
}
