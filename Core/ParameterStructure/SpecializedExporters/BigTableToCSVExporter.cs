using ParameterStructure.Values;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ParameterStructure.SpecializedExporters
{
    /// <summary>
    /// Writes a <see cref="MultiValueBigTable"/> to a CSV file.
    /// The file holds (each optional) a line of column names, a line of column units, and then one line per row that
    /// starts with the row name and the row unit followed by the values. When row headers or units are written, the
    /// header lines start with as many empty cells.
    /// </summary>
    public static class BigTableToCSVExporter
    {
        /// <summary>
        /// Exports the table to a CSV file (UTF-8). An existing file is overwritten.
        /// </summary>
        /// <param name="table">The table to export</param>
        /// <param name="path">The path of the file</param>
        /// <param name="delimiter">The text between two cells</param>
        /// <param name="decimalSeparator">The decimal separator of the values</param>
        /// <param name="textQualifier">Encloses the names and units (inner occurrences are doubled); empty for none</param>
        /// <param name="columnHeaders">Write the line of column names</param>
        /// <param name="rowHeaders">Write the row names in front of each row</param>
        /// <param name="columnUnits">Write the line of column units</param>
        /// <param name="rowUnits">Write the row units in front of each row</param>
        public static void ExportToCSV(MultiValueBigTable table, string path, string delimiter, string decimalSeparator, string textQualifier,
            bool columnHeaders, bool rowHeaders, bool columnUnits, bool rowUnits)
        {
            if (table == null) throw new ArgumentNullException(nameof(table));
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
            if (string.IsNullOrEmpty(delimiter)) throw new ArgumentException("The delimiter may not be empty", nameof(delimiter));
            if (string.IsNullOrEmpty(decimalSeparator)) throw new ArgumentException("The decimal separator may not be empty", nameof(decimalSeparator));

            File.WriteAllText(path, ExportToString(table, delimiter, decimalSeparator, textQualifier, columnHeaders, rowHeaders, columnUnits, rowUnits),
                new UTF8Encoding(false));
        }

        /// <summary>
        /// Creates the CSV text that <see cref="ExportToCSV"/> writes
        /// </summary>
        /// <returns>The CSV text, lines separated by <see cref="Environment.NewLine"/></returns>
        private static string ExportToString(MultiValueBigTable table, string delimiter, string decimalSeparator, string textQualifier,
            bool columnHeaders, bool rowHeaders, bool columnUnits, bool rowUnits)
        {
            var format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            format.NumberDecimalSeparator = decimalSeparator;
            format.NumberGroupSeparator = string.Empty;

            int leadingCells = (rowHeaders ? 1 : 0) + (rowUnits ? 1 : 0);
            var sb = new StringBuilder();

            if (columnHeaders)
                AppendLine(sb, delimiter, Enumerable.Repeat(string.Empty, leadingCells).Concat(table.ColumnHeaders.Select(x => Quote(x.Name, textQualifier))));
            if (columnUnits)
                AppendLine(sb, delimiter, Enumerable.Repeat(string.Empty, leadingCells).Concat(table.ColumnHeaders.Select(x => Quote(x.Unit, textQualifier))));

            for (int r = 0; r < table.Count(0); r++)
            {
                var cells = new List<string>();
                if (rowHeaders)
                    cells.Add(Quote(table.RowHeaders[r].Name, textQualifier));
                if (rowUnits)
                    cells.Add(Quote(table.RowHeaders[r].Unit, textQualifier));
                for (int c = 0; c < table.Count(1); c++)
                    cells.Add(table[r, c].ToString("R", format));
                AppendLine(sb, delimiter, cells);
            }

            return sb.ToString();
        }

        private static void AppendLine(StringBuilder sb, string delimiter, IEnumerable<string> cells)
        {
            sb.Append(string.Join(delimiter, cells));
            sb.Append(Environment.NewLine);
        }

        private static string Quote(string text, string qualifier)
        {
            text = text ?? string.Empty;
            if (string.IsNullOrEmpty(qualifier))
                return text;
            return qualifier + text.Replace(qualifier, qualifier + qualifier) + qualifier;
        }
    }
}
