using ParameterStructure.Values;
using SIMULTAN.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace ParameterStructure.EXCEL
{
    using HierarchicalProject = SIMULTAN.Project.Project.HierarchicalProject;

    /// <summary>
    /// Imports the first worksheet of an Excel workbook (.xlsx) as a new big table. The first row holds the column names;
    /// all other rows hold the values. Cells that are empty or hold no number become 0. The workbook is read directly
    /// from the file, no Excel installation is needed.
    /// </summary>
    public class ExcelStandardImporter
    {
        private static readonly XNamespace main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private static readonly XNamespace officeRelations = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private static readonly XNamespace packageRelations = "http://schemas.openxmlformats.org/package/2006/relationships";

        /// <summary>
        /// Imports a table whose first column holds the row names
        /// </summary>
        /// <param name="project">The project the table is created in</param>
        /// <param name="file">The workbook</param>
        /// <param name="factory">The value field manager that receives the table</param>
        /// <exception cref="FileInUseException">When another program has the file open</exception>
        public MultiValueBigTable ImportBigTableWNamesFromFile(HierarchicalProject project, FileInfo file, MultiValueFactory factory)
        {
            return this.Import(project, file, factory, true);
        }

        /// <summary>
        /// Imports a table whose columns all hold values; the rows get numbered names
        /// </summary>
        /// <param name="project">The project the table is created in</param>
        /// <param name="file">The workbook</param>
        /// <param name="factory">The value field manager that receives the table</param>
        /// <exception cref="FileInUseException">When another program has the file open</exception>
        public MultiValueBigTable ImportBigTableFromFile(HierarchicalProject project, FileInfo file, MultiValueFactory factory)
        {
            return this.Import(project, file, factory, false);
        }

        private MultiValueBigTable Import(HierarchicalProject project, FileInfo file, MultiValueFactory factory, bool hasRowNames)
        {
            var rows = ReadFirstSheet(file);
            if (rows.Count == 0)
                throw new FormatException("The worksheet is empty");

            int columnCount = rows.Max(r => r.Count);
            int firstValueColumn = hasRowNames ? 1 : 0;
            if (columnCount <= firstValueColumn)
                throw new FormatException("The worksheet has no value columns");

            string unit = SIMULTAN.Lang.CM_MV_DEFAULT_UNIT;
            var columnHeaders = Enumerable.Range(firstValueColumn, columnCount - firstValueColumn)
                .Select(c => new MultiValueBigTableHeader(Cell(rows[0], c), unit)).ToList();

            var dataRows = rows.Skip(1).ToList();
            var values = dataRows.Select(r => Enumerable.Range(firstValueColumn, columnCount - firstValueColumn)
                .Select(c => double.TryParse(Cell(r, c), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0.0).ToList()).ToList();
            var rowHeaders = hasRowNames ? dataRows.Select(r => new MultiValueBigTableHeader(Cell(r, 0), unit)).ToList() : null;

            return factory.CreateBigTable(project, Path.GetFileNameWithoutExtension(file.Name), unit, unit, columnHeaders, rowHeaders,
                values.Count > 0 ? values : null);
        }

        private static string Cell(List<string> row, int column)
        {
            return column < row.Count ? row[column] ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// Reads the cells of the first worksheet as text, one list per row (numbers in invariant format). Missing cells are null.
        /// </summary>
        private static List<List<string>> ReadFirstSheet(FileInfo file)
        {
            ZipArchive archive;
            try
            {
                archive = new ZipArchive(file.Open(FileMode.Open, FileAccess.Read, FileShare.Read), ZipArchiveMode.Read);
            }
            catch (IOException e) when (!(e is FileNotFoundException) && !(e is DirectoryNotFoundException))
            {
                throw new FileInUseException(file, e);
            }

            using (archive)
            {
                var workbook = LoadXml(archive, "xl/workbook.xml");
                var firstSheet = workbook.Descendants(main + "sheet").FirstOrDefault()
                    ?? throw new FormatException("The workbook has no worksheet");
                string relationId = (string)firstSheet.Attribute(officeRelations + "id");

                var relations = LoadXml(archive, "xl/_rels/workbook.xml.rels");
                string target = relations.Descendants(packageRelations + "Relationship")
                    .FirstOrDefault(x => (string)x.Attribute("Id") == relationId)?.Attribute("Target")?.Value
                    ?? throw new FormatException("The worksheet part is missing");
                string sheetPath = target.StartsWith("/") ? target.TrimStart('/') : "xl/" + target;

                var sharedStrings = new List<string>();
                if (archive.GetEntry("xl/sharedStrings.xml") != null)
                {
                    sharedStrings = LoadXml(archive, "xl/sharedStrings.xml").Root.Elements(main + "si")
                        .Select(si => string.Concat(si.Descendants(main + "t").Select(t => t.Value))).ToList();
                }

                var result = new List<List<string>>();
                foreach (var row in LoadXml(archive, sheetPath).Descendants(main + "row"))
                {
                    int rowIndex = (int?)row.Attribute("r") ?? result.Count + 1;
                    while (result.Count < rowIndex)
                        result.Add(new List<string>());
                    var cells = result[rowIndex - 1];

                    foreach (var cell in row.Elements(main + "c"))
                    {
                        int column = cell.Attribute("r") != null ? ColumnIndex((string)cell.Attribute("r")) : cells.Count;
                        while (cells.Count <= column)
                            cells.Add(null);
                        cells[column] = CellText(cell, sharedStrings);
                    }
                }
                return result;
            }
        }

        private static XDocument LoadXml(ZipArchive archive, string path)
        {
            var entry = archive.GetEntry(path) ?? throw new FormatException("The workbook part " + path + " is missing");
            using (var stream = entry.Open())
                return XDocument.Load(stream);
        }

        private static string CellText(XElement cell, List<string> sharedStrings)
        {
            string type = (string)cell.Attribute("t");
            if (type == "inlineStr")
                return string.Concat(cell.Descendants(main + "t").Select(t => t.Value));

            string value = (string)cell.Element(main + "v");
            if (value == null)
                return null;
            if (type == "s")
                return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) && index < sharedStrings.Count
                    ? sharedStrings[index] : string.Empty;
            return value;
        }

        /// <summary>
        /// The zero-based column of a cell reference, e.g. "C7" gives 2
        /// </summary>
        private static int ColumnIndex(string reference)
        {
            int column = 0;
            foreach (char c in reference)
            {
                if (c < 'A' || c > 'Z')
                    break;
                column = column * 26 + (c - 'A' + 1);
            }
            return column - 1;
        }
    }
}
