using SIMULTAN.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace ParameterStructure.EXCEL
{
    /// <summary>
    /// A rectangular range of one sheet together with the data to write into it (or, for output rules, the range to read).
    /// The range is stored as X = first column, Y = first row (both starting at 1), Z = number of columns, W = number of rows.
    /// A mapping holds either text data or numeric data; each list entry is one row of the range.
    /// </summary>
    public class DataToExcelMapping : PropertyChangedBase
    {
        #region Properties

        /// <summary>
        /// The name of the sheet
        /// </summary>
        public string SheetName
        {
            get { return this.sheetName; }
            set { this.SetProperty(ref this.sheetName, value); }
        }
        private string sheetName;

        /// <summary>
        /// The range: X = first column, Y = first row (both starting at 1), Z = number of columns, W = number of rows
        /// </summary>
        public Point4D Range
        {
            get { return new Point4D(this.column, this.row, this.columnCount, this.rowCount); }
            set { this.SetRange(value.X, value.Y, value.Z, value.W); }
        }
        private double column, row, columnCount, rowCount;

        /// <summary>
        /// The first column of the range (starting at 1)
        /// </summary>
        public int Column => (int)this.column;
        /// <summary>
        /// The first row of the range (starting at 1)
        /// </summary>
        public int Row => (int)this.row;
        /// <summary>
        /// The number of columns of the range
        /// </summary>
        public int ColumnCount => (int)this.columnCount;
        /// <summary>
        /// The number of rows of the range
        /// </summary>
        public int RowCount => (int)this.rowCount;

        /// <summary>
        /// The text to write, one list per row. Null when the mapping holds numbers or no data.
        /// </summary>
        public List<List<string>> TextData { get; private set; }

        /// <summary>
        /// The numbers to write, one list per row. Null when the mapping holds text or no data.
        /// </summary>
        public List<List<double>> NumericData { get; private set; }

        #endregion

        #region Init

        /// <summary>
        /// Creates a mapping without data
        /// </summary>
        /// <param name="sheetName">The sheet</param>
        /// <param name="column">First column (starting at 1)</param>
        /// <param name="row">First row (starting at 1)</param>
        /// <param name="columnCount">Number of columns</param>
        /// <param name="rowCount">Number of rows</param>
        public DataToExcelMapping(string sheetName, int column, int row, int columnCount, int rowCount)
        {
            this.sheetName = sheetName;
            this.column = column;
            this.row = row;
            this.columnCount = columnCount;
            this.rowCount = rowCount;
        }

        /// <summary>
        /// Creates a mapping holding text. The range covers the data.
        /// </summary>
        /// <param name="sheetName">The sheet</param>
        /// <param name="column">First column (starting at 1)</param>
        /// <param name="row">First row (starting at 1)</param>
        /// <param name="textData">The text, one list per row</param>
        public DataToExcelMapping(string sheetName, int column, int row, List<List<string>> textData)
            : this(sheetName, column, row, textData.Count == 0 ? 0 : textData.Max(x => x.Count), textData.Count)
        {
            this.TextData = textData;
        }

        /// <summary>
        /// Creates a mapping holding numbers. The range covers the data.
        /// </summary>
        /// <param name="sheetName">The sheet</param>
        /// <param name="column">First column (starting at 1)</param>
        /// <param name="row">First row (starting at 1)</param>
        /// <param name="numericData">The numbers, one list per row</param>
        public DataToExcelMapping(string sheetName, int column, int row, List<List<double>> numericData)
            : this(sheetName, column, row, numericData.Count == 0 ? 0 : numericData.Max(x => x.Count), numericData.Count)
        {
            this.NumericData = numericData;
        }

        /// <summary>
        /// Creates a mapping without data, e.g. the range of an output rule
        /// </summary>
        /// <param name="sheetName">The sheet</param>
        /// <param name="range">The range (X = first column, Y = first row, Z = number of columns, W = number of rows)</param>
        public static DataToExcelMapping CreateEmpty(string sheetName, Point4D range)
        {
            var mapping = new DataToExcelMapping(sheetName, 0, 0, 0, 0);
            mapping.SetRange(range.X, range.Y, range.Z, range.W);
            return mapping;
        }

        /// <summary>
        /// Copies sheet name, range and data of each mapping
        /// </summary>
        /// <param name="originals">The mappings to copy</param>
        /// <returns>The copies, in the same order</returns>
        public static List<DataToExcelMapping> Copy(IEnumerable<DataToExcelMapping> originals)
        {
            return originals.Select(x => new DataToExcelMapping(x.SheetName, 0, 0, 0, 0)
            {
                column = x.column,
                row = x.row,
                columnCount = x.columnCount,
                rowCount = x.rowCount,
                TextData = x.TextData?.Select(r => new List<string>(r)).ToList(),
                NumericData = x.NumericData?.Select(r => new List<double>(r)).ToList(),
            }).ToList();
        }

        #endregion

        private void SetRange(double column, double row, double columnCount, double rowCount)
        {
            if (this.column != column || this.row != row || this.columnCount != columnCount || this.rowCount != rowCount)
            {
                this.column = column;
                this.row = row;
                this.columnCount = columnCount;
                this.rowCount = rowCount;
                this.NotifyPropertyChanged(nameof(Range));
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Format("{0}!({1},{2}) {3}x{4}", this.SheetName, this.Column, this.Row, this.ColumnCount, this.RowCount);
        }
    }
}
