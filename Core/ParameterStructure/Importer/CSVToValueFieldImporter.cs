using ParameterStructure.Values;
using SIMULTAN;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using HierarchicalProjectType = SIMULTAN.Project.Project.HierarchicalProject;

namespace ParameterStructure.Importer
{
    /// <summary>
    /// Describes the layout of a CSV file read by <see cref="CSVToValueFieldImporter"/>
    /// </summary>
    public class CSVToValueFieldImporterSettings
    {
        /// <summary>
        /// The name of the created value field
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The text between two cells
        /// </summary>
        public string Delimiter { get; set; } = ",";
        /// <summary>
        /// The decimal separator of the values
        /// </summary>
        public string DecimalSeparator { get; set; } = ".";
        /// <summary>
        /// The first line holds the column names
        /// </summary>
        public bool HasColumnHeaders { get; set; }
        /// <summary>
        /// A line with the column units follows (after the column names, when present)
        /// </summary>
        public bool HasColumnUnits { get; set; }
        /// <summary>
        /// Each line starts with the row name
        /// </summary>
        public bool HasRowHeaders { get; set; }
        /// <summary>
        /// Each line holds the row unit (after the row name, when present)
        /// </summary>
        public bool HasRowUnits { get; set; }
    }

    /// <summary>
    /// Reads a CSV file into a new <see cref="MultiValueBigTable"/>. The layout is the one written by
    /// <see cref="SpecializedExporters.BigTableToCSVExporter"/>: optional lines of column names and units, then one line
    /// per row with optional row name and unit in front of the values. Empty cells are read as NaN.
    /// </summary>
    public static class CSVToValueFieldImporter
    {
        /// <summary>
        /// Reads the file and adds the table to the factory
        /// </summary>
        /// <param name="factory">The factory the table is added to</param>
        /// <param name="project">The project the table is created in; may be null</param>
        /// <param name="file">The CSV file</param>
        /// <param name="settings">The layout of the file</param>
        /// <param name="error">The reason when nothing was imported, null otherwise</param>
        /// <returns>The created table, or null when the file could not be read (nothing is added then)</returns>
        public static MultiValue Import(MultiValueFactory factory, HierarchicalProjectType project, FileInfo file, CSVToValueFieldImporterSettings settings, out string error)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            error = null;
            if (file == null || !file.Exists)
            {
                error = Lang.CM_VALUEFIELDS_CSVIMPORTEXPORT_NOFILE;
                return null;
            }

            var data = Parse(File.ReadAllLines(file.FullName, Encoding.UTF8), settings, out error);
            if (data == null)
                return null;

            return factory.CreateBigTable(project, settings.Name, Lang.CM_MV_DEFAULT_UNIT, Lang.CM_MV_DEFAULT_UNIT,
                data.Item1, data.Item2, data.Item3);
        }

        /// <summary>
        /// Splits the lines of a CSV file into headers and values
        /// </summary>
        /// <param name="lines">The lines of the file</param>
        /// <param name="settings">The layout</param>
        /// <param name="error">The reason when the lines cannot be read, null otherwise</param>
        /// <returns>Column headers, row headers and the values (one list per row), or null on error</returns>
        public static Tuple<List<MultiValueBigTableHeader>, List<MultiValueBigTableHeader>, List<List<double>>> Parse(
            IEnumerable<string> lines, CSVToValueFieldImporterSettings settings, out string error)
        {
            error = null;
            var delimiter = string.IsNullOrEmpty(settings.Delimiter) ? "," : settings.Delimiter;
            var format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            format.NumberDecimalSeparator = string.IsNullOrEmpty(settings.DecimalSeparator) ? "." : settings.DecimalSeparator;

            var rows = lines.Select(x => x.TrimEnd('\r')).ToList();
            while (rows.Count > 0 && rows[rows.Count - 1].Length == 0)
                rows.RemoveAt(rows.Count - 1);

            int leading = (settings.HasRowHeaders ? 1 : 0) + (settings.HasRowUnits ? 1 : 0);
            int lineIndex = 0;
            List<string> names = null, units = null;
            if (settings.HasColumnHeaders && lineIndex < rows.Count)
                names = Split(rows[lineIndex++], delimiter).Skip(leading).Select(Unquote).ToList();
            if (settings.HasColumnUnits && lineIndex < rows.Count)
                units = Split(rows[lineIndex++], delimiter).Skip(leading).Select(Unquote).ToList();

            if (lineIndex >= rows.Count)
            {
                error = Lang.CM_VALUEFIELDS_CSVIMPORT_NO_VALUES;
                return null;
            }

            int columns = names?.Count ?? units?.Count ?? Split(rows[lineIndex], delimiter).Count - leading;
            if (columns <= 0)
            {
                error = Lang.CM_VALUEFIELDS_CSVIMPORT_NO_VALUES;
                return null;
            }

            var rowHeaders = new List<MultiValueBigTableHeader>();
            var values = new List<List<double>>();
            for (int i = lineIndex; i < rows.Count; i++)
            {
                var cells = Split(rows[i], delimiter);
                if (cells.Count != leading + columns)
                {
                    error = string.Format(Lang.CM_VALUEFIELDS_CSVIMPORT_ROW_LENGTH, i + 1, leading + columns, cells.Count);
                    return null;
                }

                int r = values.Count;
                string rowName = settings.HasRowHeaders ? Unquote(cells[0]) : string.Format(Lang.CM_MBT_DEFAULT_ROW_FORMAT, r);
                string rowUnit = settings.HasRowUnits ? Unquote(cells[settings.HasRowHeaders ? 1 : 0]) : Lang.CM_MV_DEFAULT_UNIT;
                rowHeaders.Add(new MultiValueBigTableHeader(rowName, rowUnit));

                var row = new List<double>(columns);
                for (int c = 0; c < columns; c++)
                {
                    var text = cells[leading + c].Trim();
                    if (text.Length == 0)
                        row.Add(double.NaN);
                    else if (double.TryParse(text, NumberStyles.Float, format, out double value))
                        row.Add(value);
                    else
                    {
                        error = string.Format(Lang.CM_VALUEFIELDS_CSVIMPORT_NOT_A_NUMBER, text, i + 1, leading + c + 1);
                        return null;
                    }
                }
                values.Add(row);
            }

            var columnHeaders = new List<MultiValueBigTableHeader>(columns);
            for (int c = 0; c < columns; c++)
            {
                string name = names != null && c < names.Count ? names[c] : string.Format(Lang.CM_MV_NEW_MVBT_COLUMN_HEADER_FORMAT, c + 1);
                string unit = units != null && c < units.Count ? units[c] : Lang.CM_MBT_NEW_COLUMN_UNIT;
                columnHeaders.Add(new MultiValueBigTableHeader(name, unit));
            }

            return Tuple.Create(columnHeaders, rowHeaders, values);
        }

        private static List<string> Split(string line, string delimiter)
        {
            return line.Split(new[] { delimiter }, StringSplitOptions.None).ToList();
        }

        private static string Unquote(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                return text.Substring(1, text.Length - 2).Replace("\"\"", "\"");
            return text;
        }
    }
}
