using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using VBIDE = Microsoft.Vbe.Interop;

namespace EXCELImportExport
{
    /// <summary>
    /// Drives an Excel application: opens a workbook, writes ranges of values into its sheets, runs its macros and reads
    /// ranges back. Rows and columns start at 1.
    /// </summary>
    public class ExcelConnector
    {
        private Excel.Application application;
        private Excel.Workbook workbook;

        /// <summary>
        /// Opens a workbook (closing a different one that is open) and checks that it has the required sheets
        /// </summary>
        /// <param name="file">The workbook file</param>
        /// <param name="workSheets">The names of the sheets that have to exist</param>
        /// <returns>Whether the workbook is ready, and the required sheets it lacks. When the workbook cannot be opened the
        /// list is empty</returns>
        public (bool, List<string>) EstablishConnectionTo(FileInfo file, List<string> workSheets)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));

            var missing = new List<string>();
            try
            {
                if (this.application == null)
                    this.application = new Excel.Application() { Visible = false, DisplayAlerts = false };

                if (this.workbook != null && !string.Equals(this.workbook.FullName, file.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    this.workbook.Close(false);
                    this.workbook = null;
                }
                if (this.workbook == null)
                    this.workbook = this.application.Workbooks.Open(file.FullName);
            }
            catch (Exception)
            {
                // Missing, locked or damaged files: the caller reports that no connection could be made
                this.workbook = null;
                return (false, missing);
            }

            if (workSheets != null)
                missing.AddRange(workSheets.Where(x => !HasWorkSheet(x)).Distinct());
            return (missing.Count == 0, missing);
        }

        /// <summary>
        /// Returns whether the open workbook has a sheet of the given name
        /// </summary>
        /// <param name="sheetName">The name of the sheet</param>
        /// <returns>True when the sheet exists, False when it does not or no workbook is open</returns>
        public bool HasWorkSheet(string sheetName)
        {
            if (this.workbook == null)
                return false;
            foreach (Excel.Worksheet sheet in this.workbook.Worksheets)
            {
                if (sheet.Name == sheetName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns whether the open workbook contains a macro of the given name, looked up in the procedures of the
        /// workbook's macro project (Excel has to trust access to the VBA project object model)
        /// </summary>
        /// <param name="macroName">The name of the macro, with or without the name of its module ("Module1.Run")</param>
        public bool MacroExists(string macroName)
        {
            if (this.workbook == null)
                return false;
            if (!this.workbook.HasVBProject)
                return false;
            foreach (VBIDE.VBComponent component in this.workbook.VBProject.VBComponents)
            {
                var code = component.CodeModule;
                for (int line = code.CountOfDeclarationLines + 1; line <= code.CountOfLines; line++)
                {
                    string procedure = code.get_ProcOfLine(line, out _);
                    if (procedure == macroName || component.Name + "." + procedure == macroName)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs a macro of the open workbook
        /// </summary>
        /// <param name="macroName">The name of the macro</param>
        public void ExecuteMacro(string macroName)
        {
            CheckConnection();
            this.application.Run("'" + this.workbook.Name + "'!" + macroName);
        }

        /// <summary>
        /// Writes values into a sheet of the open workbook, starting at a cell. Strings are written as text, everything else
        /// as number (or boolean).
        /// </summary>
        /// <param name="sheetName">The name of the sheet</param>
        /// <param name="data">The values</param>
        /// <param name="rowWise">True: each inner list is one row. False: each inner list is one column</param>
        /// <param name="result">Null on success, otherwise why nothing was written</param>
        /// <param name="column">Column of the first cell, starting at 1</param>
        /// <param name="row">Row of the first cell, starting at 1</param>
        public void SendRangeToExcel<T>(string sheetName, List<List<T>> data, bool rowWise, out string result, int column, int row)
        {
            result = null;
            if (this.workbook == null)
            {
                result = "No workbook is open";
                return;
            }
            if (!HasWorkSheet(sheetName))
            {
                result = string.Format(CultureInfo.InvariantCulture, "The workbook has no sheet \"{0}\"", sheetName);
                return;
            }
            if (column < 1 || row < 1)
            {
                result = string.Format(CultureInfo.InvariantCulture, "The range has to start at row 1 and column 1 or later (row {0}, column {1})", row, column);
                return;
            }
            if (data == null)
                return;

            var cells = ((Excel.Worksheet)this.workbook.Worksheets[sheetName]).Cells;
            for (int i = 0; i < data.Count; i++)
            {
                if (data[i] == null)
                    continue;
                for (int j = 0; j < data[i].Count; j++)
                {
                    int r = rowWise ? row + i : row + j;
                    int c = rowWise ? column + j : column + i;
                    ((Excel.Range)cells[r, c]).Value2 = data[i][j];
                }
            }
        }

        /// <summary>
        /// Reads a range of a sheet of the open workbook
        /// </summary>
        /// <typeparam name="T">Type the values are converted to, e.g. string or double. Empty cells give an empty string
        /// or 0</typeparam>
        /// <param name="sheetName">The name of the sheet</param>
        /// <param name="column">First column, starting at 1</param>
        /// <param name="row">First row, starting at 1</param>
        /// <param name="columnCount">Number of columns</param>
        /// <param name="rowCount">Number of rows</param>
        /// <param name="rowWise">True: each inner list is one row. False: each inner list is one column</param>
        /// <exception cref="InvalidOperationException">When no workbook is open or the sheet does not exist</exception>
        /// <exception cref="FormatException">When a cell cannot be converted to <typeparamref name="T"/></exception>
        public List<List<T>> GetValuesFrom<T>(string sheetName, int column, int row, int columnCount, int rowCount, bool rowWise)
        {
            CheckConnection();
            if (!HasWorkSheet(sheetName))
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The workbook has no sheet \"{0}\"", sheetName));

            var cells = ((Excel.Worksheet)this.workbook.Worksheets[sheetName]).Cells;
            var result = new List<List<T>>();
            int outer = rowWise ? rowCount : columnCount;
            int inner = rowWise ? columnCount : rowCount;
            for (int i = 0; i < outer; i++)
            {
                var line = new List<T>(Math.Max(inner, 0));
                for (int j = 0; j < inner; j++)
                {
                    int r = rowWise ? row + i : row + j;
                    int c = rowWise ? column + j : column + i;
                    line.Add(ConvertValue<T>(((Excel.Range)cells[r, c]).Value2, r, c));
                }
                result.Add(line);
            }
            return result;
        }

        /// <summary>
        /// Closes the workbook without saving and ends the Excel application
        /// </summary>
        public void CloseConnectionClean()
        {
            if (this.workbook != null)
            {
                this.workbook.Close(false);
                this.workbook = null;
            }
            if (this.application != null)
            {
                this.application.Quit();
                this.application = null;
            }
        }

        /// <summary>
        /// Returns the column letters of a column number, e.g. "A" for 1, "Z" for 26 and "AA" for 27
        /// </summary>
        /// <param name="number">The column number, starting at 1</param>
        public static string LettersFromAnyNr(int number)
        {
            if (number < 1)
                throw new ArgumentOutOfRangeException(nameof(number), "Columns start at 1");

            string letters = "";
            for (int n = number; n > 0; n = (n - 1) / 26)
                letters = (char)('A' + (n - 1) % 26) + letters;
            return letters;
        }

        private void CheckConnection()
        {
            if (this.application == null || this.workbook == null)
                throw new InvalidOperationException("No workbook is open. Call EstablishConnectionTo first.");
        }

        private static T ConvertValue<T>(object value, int row, int column)
        {
            var target = typeof(T);
            if (target == typeof(string))
            {
                string text;
                if (value == null)
                    text = string.Empty;
                else if (value is double d)
                    text = d.ToString("R", CultureInfo.InvariantCulture);
                else
                    text = Convert.ToString(value, CultureInfo.InvariantCulture);
                return (T)(object)text;
            }

            if (value == null)
                return default(T);

            try
            {
                if (value is string s && (target == typeof(double) || target == typeof(int) || target == typeof(float) || target == typeof(long)))
                    value = double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new FormatException(string.Format(CultureInfo.InvariantCulture, "The cell {0}{1} holds \"{2}\", which is no {3}",
                    LettersFromAnyNr(column), row, value, target.Name), e);
            }
        }
    }
}
