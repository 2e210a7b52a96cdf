using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace SIMULTAN.Util.Comparer
{
    /// <summary>
    /// Compares texts the way people sort them: runs of digits are compared by their numeric value, the other parts
    /// without regard to case. E.g. "Layer 2" comes before "Layer 10".
    /// </summary>
    public class AlphaNumericComparer : IComparer, IComparer<string>
    {
        /// <summary>
        /// Compares two objects by their text (<see cref="object.ToString"/>). Null comes first.
        /// </summary>
        /// <param name="x">The first object</param>
        /// <param name="y">The second object</param>
        /// <returns>Less than 0 when x comes first, 0 when both are equal, more than 0 when y comes first</returns>
        public virtual int Compare(object x, object y)
        {
            return Compare(x?.ToString(), y?.ToString());
        }

        /// <summary>
        /// Compares two texts. Null comes first.
        /// </summary>
        /// <param name="x">The first text</param>
        /// <param name="y">The second text</param>
        /// <returns>Less than 0 when x comes first, 0 when both are equal, more than 0 when y comes first</returns>
        public int Compare(string x, string y)
        {
            if (x == null)
                return y == null ? 0 : -1;
            if (y == null)
                return 1;

            int ix = 0, iy = 0;
            while (ix < x.Length && iy < y.Length)
            {
                if (char.IsDigit(x[ix]) && char.IsDigit(y[iy]))
                {
                    int startX = ix, startY = iy;
                    while (ix < x.Length && char.IsDigit(x[ix])) ix++;
                    while (iy < y.Length && char.IsDigit(y[iy])) iy++;

                    int result = CompareNumbers(x.Substring(startX, ix - startX), y.Substring(startY, iy - startY));
                    if (result != 0)
                        return result;
                }
                else
                {
                    int startX = ix, startY = iy;
                    while (ix < x.Length && !char.IsDigit(x[ix])) ix++;
                    while (iy < y.Length && !char.IsDigit(y[iy])) iy++;

                    int result = string.Compare(x.Substring(startX, ix - startX), y.Substring(startY, iy - startY),
                        CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
                    if (result != 0)
                        return result;
                }
            }

            // The text that has more parts left comes later; equal texts fall back to an ordinal comparison so that the order is total
            int lengthResult = (x.Length - ix).CompareTo(y.Length - iy);
            if (lengthResult != 0)
                return lengthResult;
            return string.CompareOrdinal(x, y);
        }

        private static int CompareNumbers(string a, string b)
        {
            // Leading zeros do not change the value; without them the longer run is the larger number
            string ta = a.TrimStart('0'), tb = b.TrimStart('0');
            if (ta.Length != tb.Length)
                return ta.Length.CompareTo(tb.Length);
            int result = string.CompareOrdinal(ta, tb);
            if (result != 0)
                return result;
            // Same value: fewer leading zeros first ("2" before "02")
            return a.Length.CompareTo(b.Length);
        }
    }
}
