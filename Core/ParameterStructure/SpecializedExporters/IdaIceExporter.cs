using ParameterStructure.Values;
using SIMULTAN;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ParameterStructure.SpecializedExporters
{
    /// <summary>
    /// Exports a schedule (a calendar of loads) held in a <see cref="MultiValueBigTable"/> as plain text. Each row of the
    /// table is one step of the schedule: the first column holds the time, the other columns the values at that time.
    /// The file holds one line per row with the time and the values, separated by tabs, numbers in the invariant culture.
    /// </summary>
    public static class IdaIceExporter
    {
        private const string DELIMITER = "\t";

        /// <summary>
        /// Checks whether a table can be exported as schedule: it exists, has at least one row and two columns (time and
        /// one value), all cells are finite numbers and the times rise from row to row
        /// </summary>
        /// <param name="table">The table; null when the value field is no big table</param>
        /// <returns>The error messages; empty when the table can be exported</returns>
        public static List<string> CheckIdaIceExportForErrors(MultiValueBigTable table)
        {
            var errors = new List<string>();
            if (table == null)
            {
                errors.Add(Lang.CM_EXPORTERS_IDAICE_ERR_NO_TABLE);
                return errors;
            }

            int rows = table.Count(0), columns = table.Count(1);
            if (rows < 1 || columns < 2)
            {
                errors.Add(string.Format(Lang.CM_EXPORTERS_IDAICE_ERR_SHAPE, table.Name));
                return errors;
            }

            // one message for the first cell that is no number, one for the first time that does not rise
            bool numbersChecked = false;
            for (int r = 0; r < rows && !numbersChecked; r++)
            {
                for (int c = 0; c < columns && !numbersChecked; c++)
                {
                    double value = table[r, c];
                    if (double.IsNaN(value) || double.IsInfinity(value))
                    {
                        errors.Add(string.Format(Lang.CM_EXPORTERS_IDAICE_ERR_NOT_A_NUMBER, table.RowHeaders[r].Name, table.ColumnHeaders[c].Name));
                        numbersChecked = true;
                    }
                }
            }

            for (int r = 1; r < rows; r++)
            {
                if (!(table[r, 0] > table[r - 1, 0]))
                {
                    errors.Add(string.Format(Lang.CM_EXPORTERS_IDAICE_ERR_TIME_ORDER, table.RowHeaders[r].Name));
                    break;
                }
            }
            return errors;
        }

        /// <summary>
        /// Writes the schedule to the file (UTF-8); an existing file is overwritten
        /// </summary>
        /// <exception cref="ArgumentException">The table fails <see cref="CheckIdaIceExportForErrors"/> (the message is the first error)</exception>
        public static void ExportIdaIceSchedule(MultiValueBigTable table, FileInfo file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            var errors = CheckIdaIceExportForErrors(table);
            if (errors.Count > 0)
                throw new ArgumentException(errors[0], nameof(table));

            var sb = new StringBuilder();
            for (int r = 0; r < table.Count(0); r++)
            {
                for (int c = 0; c < table.Count(1); c++)
                {
                    if (c > 0)
                        sb.Append(DELIMITER);
                    sb.Append(table[r, c].ToString("R", CultureInfo.InvariantCulture));
                }
                sb.Append(Environment.NewLine);
            }
            File.WriteAllText(file.FullName, sb.ToString(), new UTF8Encoding(false));
        }
    }
}
