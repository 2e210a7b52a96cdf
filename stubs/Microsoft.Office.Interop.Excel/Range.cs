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

        /// <summary>
        /// The row of the (first) cell, starting at 1
        /// </summary>
        public int Row { get; }

        /// <summary>
        /// The column of the (first) cell, starting at 1
        /// </summary>
        public int Column { get; }

        internal Range(Worksheet sheet, int row, int column)
        {
            this.sheet = sheet;
            this.Row = row;
            this.Column = column;
        }

        /// <summary>
        /// The cell at a position relative to this range: [1, 1] is the first cell of the range
        /// </summary>
        /// <param name="row">Row offset, starting at 1</param>
        /// <param name="column">Column offset, starting at 1</param>
        public Range this[int row, int column]
        {
            get
            {
                if (row < 1 || column < 1)
                    throw new ArgumentOutOfRangeException(row < 1 ? nameof(row) : nameof(column), "Rows and columns start at 1");
                return new Range(this.sheet, this.Row + row - 1, this.Column + column - 1);
            }
        }

        /// <summary>
        /// The value of the cell: a string, a double, a bool, or null for an empty cell. Setting null empties the cell;
        /// numbers of other types are stored as double.
        /// </summary>
        public object Value2
        {
            get { return this.sheet.GetValue(this.Row, this.Column); }
            set
            {
                if (value != null && !(value is string) && !(value is bool))
                    value = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                this.sheet.SetValue(this.Row, this.Column, value);
            }
        }
    }
}
