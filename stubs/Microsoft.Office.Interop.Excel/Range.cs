// Stand-in for the Excel application (see Application.cs): cells of a worksheet.
using System;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A cell of a worksheet (or, for <see cref="Worksheet.Cells"/>, the sheet starting at its first cell)
    /// </summary>
    public class Range
    {
        private readonly Worksheet sheet;

        private readonly int row;
        private readonly int column;

        internal Range(Worksheet sheet, int row, int column)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
        }

        /// <summary>
        /// The cell (a <see cref="Range"/>) at a position relative to this range: [1, 1] is the first cell of the range
        /// </summary>
        /// <param name="RowIndex">Row offset, starting at 1</param>
        /// <param name="ColumnIndex">Column offset, starting at 1</param>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = Convert.ToInt32(RowIndex, System.Globalization.CultureInfo.InvariantCulture);
                int column = Convert.ToInt32(ColumnIndex, System.Globalization.CultureInfo.InvariantCulture);
                if (row < 1 || column < 1)
                    throw new ArgumentOutOfRangeException(row < 1 ? nameof(RowIndex) : nameof(ColumnIndex), "Rows and columns start at 1");
                return new Range(this.sheet, this.row + row - 1, this.column + column - 1);
            }
        }

        /// <summary>
        /// The value of the cell: a string, a double, a bool, or null for an empty cell. Setting null empties the cell;
        /// numbers of other types are stored as double.
        /// </summary>
        public object Value2
        {
            get { return this.sheet.GetValue(this.row, this.column); }
            set
            {
                if (value != null && !(value is string) && !(value is bool))
                    value = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                this.sheet.SetValue(this.row, this.column, value);
            }
        }
    }
}
