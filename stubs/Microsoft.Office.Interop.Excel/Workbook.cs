// Stand-in for the Excel application (see Application.cs): a workbook read from its file with the Open XML SDK.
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
    /// An open workbook. The cells are read when the workbook is opened; changes stay in memory, the file is not written.
    /// </summary>
    public class Workbook
    {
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

        internal Workbook(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("The workbook file does not exist", path);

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

                    var worksheet = new Worksheet(sheet.Name.Value);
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
        /// The macro project of the workbook. Only Microsoft Excel can read the macro project.
        /// </summary>
        /// <exception cref="NotSupportedException">Always</exception>
        public Microsoft.Vbe.Interop.VBProject VBProject
        {
            get
            {
                throw new NotSupportedException(string.Format(
                    "The macros of \"{0}\" cannot be listed: reading the macro project needs Microsoft Excel, which is not available here.", this.Name));
            }
        }

        /// <summary>
        /// Closes the workbook without writing the changes. Saving needs Microsoft Excel.
        /// </summary>
        /// <param name="SaveChanges">Has to be false</param>
        /// <exception cref="NotSupportedException">When <paramref name="SaveChanges"/> is true</exception>
        public void Close(object SaveChanges)
        {
            if (SaveChanges is bool save && save)
                throw new NotSupportedException(string.Format(
                    "\"{0}\" cannot be saved: writing workbooks needs Microsoft Excel, which is not available here.", this.Name));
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
    }
}
