// Stand-in for the Excel application (see Application.cs): conversion of cell references such as "B3".
using System;

namespace Microsoft.Office.Interop.Excel
{
    internal static class CellAddress
    {
        /// <summary>
        /// Splits a cell reference such as "AB12" into row 12 and column 28
        /// </summary>
        public static (int Row, int Column) Parse(string reference)
        {
            int i = 0, column = 0;
            while (i < reference.Length && char.IsLetter(reference[i]))
            {
                column = column * 26 + (char.ToUpperInvariant(reference[i]) - 'A' + 1);
                i++;
            }
            if (column == 0 || i == reference.Length || !int.TryParse(reference.Substring(i), out int row))
                throw new FormatException(string.Format("\"{0}\" is no cell reference", reference));
            return (row, column);
        }
    }
}
