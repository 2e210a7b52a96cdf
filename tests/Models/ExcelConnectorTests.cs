/*
 * Tests for ExcelConnector against real .xlsx files, written with the Open XML SDK into the temp
 * folder. CreateWorkbook produces an empty Input sheet and an Output sheet holding shared-string
 * headers and numbers. The main test connects to that file, reads ranges row-wise and column-wise
 * as double or string, writes a range, and in finally calls CloseConnectionClean before deleting
 * the file. Other tests cover a file that does not exist and the conversion of column numbers to
 * letters.
 */
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using EXCELImportExport;
using Xunit;

namespace Tests.Models
{
    public class ExcelConnectorTests
    {
        /// <summary>
        /// Writes a workbook with the sheets "Input" and "Output". Output holds a header row (shared strings) and two rows of
        /// numbers starting at B2.
        /// </summary>
        private static FileInfo CreateWorkbook()
        {
            // A random name keeps parallel or repeated runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), "connector_" + Path.GetRandomFileName() + ".xlsx");
            using (var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook(new Sheets());
                var strings = workbookPart.AddNewPart<SharedStringTablePart>();
                // Length sits at shared-string index 0 and Width at index 1. SharedCell stores
                // that index as the cell's value.
                strings.SharedStringTable = new SharedStringTable(new SharedStringItem(new Text("Length")), new SharedStringItem(new Text("Width")));

                // Sheet IDs start at 1 and rise in order, so Input gets 1 and Output gets 2.
                uint id = 1;
                foreach (var (name, rows) in new[]
                {
                    ("Input", new Row[0]),
                    ("Output", new[]
                    {
                        new Row(SharedCell("B2", 0), SharedCell("C2", 1)) { RowIndex = 2 },
                        new Row(NumberCell("B3", "1.5"), NumberCell("C3", "2")) { RowIndex = 3 },
                        new Row(NumberCell("B4", "3"), NumberCell("C4", "4.25")) { RowIndex = 4 },
                    }),
                })
                {
                    var part = workbookPart.AddNewPart<WorksheetPart>();
                    // Each sheet gets its own worksheet part, which the workbook's Sheets list
                    // references through the part's relationship ID.
                    part.Worksheet = new Worksheet(new SheetData(rows));
                    workbookPart.Workbook.Sheets.Append(new Sheet() { Id = workbookPart.GetIdOfPart(part), SheetId = id++, Name = name });
                }
            }
            // The document was disposed at the end of the using block, which saves it, so the file
            // returned is complete.
            return new FileInfo(path);
        }

        private static Cell SharedCell(string reference, int index)
        {
            return new Cell() { CellReference = reference, DataType = CellValues.SharedString, CellValue = new CellValue(index.ToString()) };
        }

        private static Cell NumberCell(string reference, string value)
        {
            // Without a DataType, the cell value is taken as a number written in invariant form.
            return new Cell() { CellReference = reference, CellValue = new CellValue(value) };
        }

        [Fact]
        public void Connector_ReadsAndWritesRangesRowOrColumnWise_AndConvertsTheCells()
        {
            var file = CreateWorkbook();
            var connector = new ExcelConnector();
            try
            {
                // Results is not in the workbook, so connecting reports false and lists exactly
                // that sheet as missing. The reads below still work on the sheets that exist.
                var (ok, missing) = connector.EstablishConnectionTo(file, new List<string> { "Input", "Results" });
                Assert.False(ok);
                Assert.Equal(new[] { "Results" }, missing);

                // Column 2 (B), row 3, 2 columns, 2 rows: row by row, then column by column
                Assert.Equal(new[] { new List<double> { 1.5, 2 }, new List<double> { 3, 4.25 } }, connector.GetValuesFrom<double>("Output", 2, 3, 2, 2, true));
                // false reads column by column instead, so the first list is column B (1.5, 3) and
                // the second is column C (2, 4.25).
                Assert.Equal(new[] { new List<double> { 1.5, 3 }, new List<double> { 2, 4.25 } }, connector.GetValuesFrom<double>("Output", 2, 3, 2, 2, false));
                // Empty cells read as empty text and as 0; a text cell is no number
                Assert.Equal(new[] { new List<string> { "" } }, connector.GetValuesFrom<string>("Input", 9, 9, 1, 1, true));
                Assert.Equal(new[] { new List<double> { 0 } }, connector.GetValuesFrom<double>("Input", 9, 9, 1, 1, true));
                // B2 holds a shared string, so reading it as double throws a FormatException whose
                // message names the cell.
                Assert.Contains("B2", Assert.Throws<System.FormatException>(() => connector.GetValuesFrom<double>("Output", 2, 2, 1, 1, true)).Message);

                // One list written as a column
                connector.SendRangeToExcel("Input", new List<List<string>> { new List<string> { "a", "b" } }, false, out string result, 4, 1);
                // A null result means the write succeeded. Written with false, the single list
                // lands as a column from column 4, row 1, so reading one column by two rows gives
                // a, then b.
                Assert.Null(result);
                Assert.Equal(new[] { new List<string> { "a" }, new List<string> { "b" } }, connector.GetValuesFrom<string>("Input", 4, 1, 1, 2, true));
                // Writing to a sheet that does not exist sets a non-null result text instead of
                // throwing.
                connector.SendRangeToExcel("Missing", new List<List<double>>(), true, out result, 1, 1);
                Assert.NotNull(result);
            }
            finally
            {
                // The connection is closed before the file is deleted, and this also runs when an
                // assertion fails.
                connector.CloseConnectionClean();
                file.Delete();
            }
        }

        [Fact]
        public void Connector_ReportsAFileThatCannotBeOpened()
        {
            var connector = new ExcelConnector();
            // A file that cannot be opened gives false with an empty missing list, and afterwards
            // the connector reports no sheet at all.
            var (ok, missing) = connector.EstablishConnectionTo(new FileInfo(Path.Combine(Path.GetTempPath(), "missing_" + Path.GetRandomFileName() + ".xlsx")), new List<string> { "A" });
            Assert.False(ok);
            Assert.Empty(missing);
            Assert.False(connector.HasWorkSheet("A"));
        }

        [Fact]
        public void LettersFromAnyNr_CountsColumnsLikeExcel()
        {
            // the last column of one letter and the first of two
            Assert.Equal("Z", ExcelConnector.LettersFromAnyNr(26));
            Assert.Equal("AA", ExcelConnector.LettersFromAnyNr(27));
        }
    }
}
