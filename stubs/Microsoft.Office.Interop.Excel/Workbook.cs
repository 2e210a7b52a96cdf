// Stand-in for the Excel application (see Application.cs): a workbook read from and written to its file with the
// Open XML SDK.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OpenXmlCell = DocumentFormat.OpenXml.Spreadsheet.Cell;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// An open workbook. The cells are read when the workbook is opened; changes stay in memory until <see cref="Save"/>.
    /// </summary>
    public class Workbook
    {
        private readonly Workbooks owner;

        /// <summary>
        /// Full path of the file
        /// </summary>
        public string FullName { get; }

        /// <summary>
        /// File name of the workbook
        /// </summary>
        public string Name { get { return Path.GetFileName(this.FullName); } }

        /// <summary>
        /// The worksheets in their order in the workbook
        /// </summary>
        public Sheets Worksheets { get; }

        /// <summary>
        /// Whether the file contains a macro project
        /// </summary>
        public bool HasVBProject { get; }

        internal Workbook(Workbooks owner, string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("The workbook file does not exist", path);

            this.owner = owner;
            this.FullName = path;

            var sheets = new List<Worksheet>();
            using (var document = SpreadsheetDocument.Open(path, false))
            {
                var workbookPart = document.WorkbookPart;
                this.HasVBProject = workbookPart.VbaProjectPart != null;
                var sharedStrings = workbookPart.SharedStringTablePart?.SharedStringTable?.Elements<SharedStringItem>().Select(x => x.InnerText).ToList()
                    ?? new List<string>();

                foreach (var sheet in workbookPart.Workbook.Sheets.Elements<Sheet>())
                {
                    // Chart sheets and macro sheets are no worksheets
                    if (!(workbookPart.GetPartById(sheet.Id.Value) is WorksheetPart part))
                        continue;

                    var worksheet = new Worksheet(this, sheet.Name.Value);
                    var sheetData = part.Worksheet.GetFirstChild<SheetData>();
                    if (sheetData != null)
                    {
                        foreach (var row in sheetData.Elements<Row>())
                        {
                            foreach (var cell in row.Elements<OpenXmlCell>())
                            {
                                if (cell.CellReference == null)
                                    continue;
                                var (r, c) = CellAddress.Parse(cell.CellReference.Value);
                                var value = ReadValue(cell, sharedStrings);
                                if (value != null)
                                    worksheet.Load(r, c, value);
                            }
                        }
                    }
                    sheets.Add(worksheet);
                }
            }
            this.Worksheets = new Sheets(sheets);
        }

        /// <summary>
        /// Returns the names of the macros in the workbook. Only Microsoft Excel can read the macro project.
        /// </summary>
        /// <returns>Never returns</returns>
        /// <exception cref="NotSupportedException">Always</exception>
        public IEnumerable<string> GetMacroNames()
        {
            throw new NotSupportedException(string.Format(
                "The macros of \"{0}\" cannot be listed: reading the macro project needs Microsoft Excel, which is not available here.", this.Name));
        }

        /// <summary>
        /// Writes the changed cells into the file. The other cells, formats and sheets stay as they are; a formula in a
        /// changed cell is replaced by the value.
        /// </summary>
        public void Save()
        {
            using (var document = SpreadsheetDocument.Open(this.FullName, true))
            {
                var workbookPart = document.WorkbookPart;
                bool formulaRemoved = false;

                foreach (var sheet in workbookPart.Workbook.Sheets.Elements<Sheet>())
                {
                    var worksheet = this.Worksheets.FirstOrDefault(x => x.Name == sheet.Name.Value);
                    if (worksheet == null || !worksheet.HasChanges || !(workbookPart.GetPartById(sheet.Id.Value) is WorksheetPart part))
                        continue;

                    var sheetData = part.Worksheet.GetFirstChild<SheetData>();
                    if (sheetData == null)
                        sheetData = part.Worksheet.AppendChild(new SheetData());

                    foreach (var change in worksheet.TakeChanges())
                        formulaRemoved |= WriteValue(sheetData, change.Key.Row, change.Key.Column, change.Value);

                    part.Worksheet.Save();
                }

                // The calculation chain lists the cells with formulas; it is rebuilt by Excel when it is missing
                if (formulaRemoved && workbookPart.CalculationChainPart != null)
                    workbookPart.DeletePart(workbookPart.CalculationChainPart);
            }
        }

        /// <summary>
        /// Closes the workbook
        /// </summary>
        /// <param name="saveChanges">Whether the changes are written into the file first</param>
        public void Close(bool saveChanges = false)
        {
            if (saveChanges)
                Save();
            this.owner.Remove(this);
        }

        private static object ReadValue(OpenXmlCell cell, List<string> sharedStrings)
        {
            if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
                return cell.InlineString?.InnerText ?? string.Empty;

            var text = cell.CellValue?.Text;
            if (text == null)
                return null;

            if (cell.DataType == null || cell.DataType.Value == CellValues.Number)
            {
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    return number;
                return text;
            }
            if (cell.DataType.Value == CellValues.SharedString)
            {
                int index = int.Parse(text, CultureInfo.InvariantCulture);
                return index >= 0 && index < sharedStrings.Count ? sharedStrings[index] : string.Empty;
            }
            if (cell.DataType.Value == CellValues.Boolean)
                return text == "1";

            // Formula results as text, errors (#DIV/0! ...) and dates stored as text
            return text;
        }

        private static bool WriteValue(SheetData sheetData, int rowIndex, int columnIndex, object value)
        {
            var row = sheetData.Elements<Row>().FirstOrDefault(x => x.RowIndex != null && x.RowIndex.Value == (uint)rowIndex);
            if (row == null)
            {
                row = new Row() { RowIndex = (uint)rowIndex };
                var next = sheetData.Elements<Row>().FirstOrDefault(x => x.RowIndex != null && x.RowIndex.Value > (uint)rowIndex);
                if (next != null)
                    sheetData.InsertBefore(row, next);
                else
                    sheetData.AppendChild(row);
            }

            string reference = CellAddress.ToReference(rowIndex, columnIndex);
            var cell = row.Elements<OpenXmlCell>().FirstOrDefault(x => x.CellReference != null && x.CellReference.Value == reference);
            if (cell == null)
            {
                cell = new OpenXmlCell() { CellReference = reference };
                var next = row.Elements<OpenXmlCell>().FirstOrDefault(x => x.CellReference != null && CellAddress.Parse(x.CellReference.Value).Column > columnIndex);
                if (next != null)
                    row.InsertBefore(cell, next);
                else
                    row.AppendChild(cell);
            }

            bool formulaRemoved = cell.CellFormula != null;
            cell.CellFormula = null;
            cell.InlineString = null;
            cell.CellValue = null;
            cell.DataType = null;

            if (value is string text)
            {
                cell.DataType = CellValues.InlineString;
                cell.InlineString = new InlineString(new Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve });
            }
            else if (value is bool flag)
            {
                cell.DataType = CellValues.Boolean;
                cell.CellValue = new CellValue(flag ? "1" : "0");
            }
            else if (value != null)
            {
                cell.CellValue = new CellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
            }
            return formulaRemoved;
        }
    }
}
