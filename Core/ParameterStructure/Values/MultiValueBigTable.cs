using SIMULTAN;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace ParameterStructure.Values
{
    /// <summary>
    /// A large two-dimensional table of values with a named header (name and unit) for every row and column.
    /// Values are addressed by zero-based row and column index.
    /// </summary>
    public class MultiValueBigTable : MultiValue
    {
        private List<List<double>> values;
        private ObservableCollection<MultiValueBigTableHeader> columnHeaders, rowHeaders;

        /// <inheritdoc />
        public override MultiValueType MVType => MultiValueType.BIGTABLE;

        /// <summary>
        /// The headers of the columns, one per column
        /// </summary>
        public ReadOnlyObservableCollection<MultiValueBigTableHeader> ColumnHeaders { get; private set; }
        /// <summary>
        /// The headers of the rows, one per row
        /// </summary>
        public ReadOnlyObservableCollection<MultiValueBigTableHeader> RowHeaders { get; private set; }

        /// <summary>
        /// Creates a new table
        /// </summary>
        /// <param name="name">The name of the table</param>
        /// <param name="unitX">The unit of the X axis</param>
        /// <param name="unitY">The unit of the Y axis</param>
        /// <param name="columnHeaders">One header per column</param>
        /// <param name="rowHeaders">One header per row</param>
        /// <param name="values">The values, one list per row, each with one value per column</param>
        public MultiValueBigTable(string name, string unitX, string unitY,
            IEnumerable<MultiValueBigTableHeader> columnHeaders, IEnumerable<MultiValueBigTableHeader> rowHeaders,
            IEnumerable<IEnumerable<double>> values)
            : base(name, unitX, unitY, string.Empty)
        {
            this.columnHeaders = new ObservableCollection<MultiValueBigTableHeader>();
            this.rowHeaders = new ObservableCollection<MultiValueBigTableHeader>();
            this.ColumnHeaders = new ReadOnlyObservableCollection<MultiValueBigTableHeader>(this.columnHeaders);
            this.RowHeaders = new ReadOnlyObservableCollection<MultiValueBigTableHeader>(this.rowHeaders);
            this.SetData(columnHeaders, rowHeaders, values, false);
        }

        /// <summary>
        /// The value in the given row and column
        /// </summary>
        /// <param name="row">Zero-based row index</param>
        /// <param name="column">Zero-based column index</param>
        public double this[int row, int column]
        {
            get
            {
                this.CheckIndex(row, column);
                return this.values[row][column];
            }
            set
            {
                this.CheckIndex(row, column);
                var old = this.values[row][column];
                if (old != value && !(double.IsNaN(old) && double.IsNaN(value)))
                {
                    this.values[row][column] = value;
                    this.NotifyValueChanged();
                }
            }
        }

        /// <summary>
        /// Returns the size of the table along a dimension
        /// </summary>
        /// <param name="dimension">0 for the number of rows, 1 for the number of columns</param>
        /// <returns>The number of rows or columns</returns>
        public int Count(int dimension)
        {
            switch (dimension)
            {
                case 0: return this.rowHeaders.Count;
                case 1: return this.columnHeaders.Count;
                default: throw new ArgumentOutOfRangeException(nameof(dimension));
            }
        }

        /// <summary>
        /// Copies a rectangular block of values
        /// </summary>
        /// <param name="range">The block; it has to lie inside the table</param>
        /// <returns>The values of the block, indexed [row, column] relative to the start of the block</returns>
        public double[,] GetRange(RowColumnRange range)
        {
            if (range.RowStart < 0 || range.ColumnStart < 0 || range.RowCount < 0 || range.ColumnCount < 0 ||
                range.RowStart + range.RowCount > this.Count(0) || range.ColumnStart + range.ColumnCount > this.Count(1))
                throw new ArgumentOutOfRangeException(nameof(range), "The range exceeds the table");

            var result = new double[range.RowCount, range.ColumnCount];
            for (int r = 0; r < range.RowCount; r++)
                for (int c = 0; c < range.ColumnCount; c++)
                    result[r, c] = this.values[range.RowStart + r][range.ColumnStart + c];
            return result;
        }

        /// <summary>
        /// Returns a copy of one row
        /// </summary>
        /// <param name="row">Zero-based row index</param>
        public List<double> GetRow(int row)
        {
            this.CheckIndex(row, 0);
            return new List<double>(this.values[row]);
        }

        /// <summary>
        /// Changes the size of the table. Values inside the new size are kept, new cells get the fill value, and new rows
        /// and columns get numbered default headers.
        /// </summary>
        /// <param name="rows">The new number of rows (at least 1)</param>
        /// <param name="columns">The new number of columns (at least 1)</param>
        /// <param name="fillValue">The value of new cells</param>
        public void Resize(int rows, int columns, double fillValue)
        {
            if (rows <= 0) throw new ArgumentOutOfRangeException(nameof(rows));
            if (columns <= 0) throw new ArgumentOutOfRangeException(nameof(columns));

            while (this.rowHeaders.Count > rows)
            {
                this.rowHeaders.RemoveAt(this.rowHeaders.Count - 1);
                this.values.RemoveAt(this.values.Count - 1);
            }
            while (this.columnHeaders.Count > columns)
                this.columnHeaders.RemoveAt(this.columnHeaders.Count - 1);
            foreach (var row in this.values)
            {
                if (row.Count > columns)
                    row.RemoveRange(columns, row.Count - columns);
                while (row.Count < columns)
                    row.Add(fillValue);
            }
            while (this.columnHeaders.Count < columns)
                this.columnHeaders.Add(new MultiValueBigTableHeader(
                    string.Format(Lang.CM_MV_NEW_MVBT_COLUMN_HEADER_FORMAT, this.columnHeaders.Count + 1), Lang.CM_MBT_NEW_COLUMN_UNIT));
            while (this.rowHeaders.Count < rows)
            {
                this.rowHeaders.Add(new MultiValueBigTableHeader(
                    string.Format(Lang.CM_MV_NEW_MVBT_ROW_HEADER_FORMAT, this.rowHeaders.Count + 1), Lang.CM_MBT_NEW_ROW_UNIT));
                this.values.Add(Enumerable.Repeat(fillValue, columns).ToList());
            }

            this.NotifyValueChanged();
        }

        /// <summary>
        /// Replaces headers and values at once
        /// </summary>
        /// <param name="columnHeaders">One header per column</param>
        /// <param name="rowHeaders">One header per row</param>
        /// <param name="values">The values, one list per row, each with one value per column</param>
        public void ReplaceData(IEnumerable<MultiValueBigTableHeader> columnHeaders, IEnumerable<MultiValueBigTableHeader> rowHeaders,
            IEnumerable<IEnumerable<double>> values)
        {
            this.SetData(columnHeaders, rowHeaders, values, true);
        }

        /// <inheritdoc />
        public override MultiValuePointer CreateNewPointer()
        {
            return new MultiValueBigTablePointer(this, 0, 0);
        }

        /// <inheritdoc />
        public override MultiValuePointer CreateNewPointer(MultiValuePointer source)
        {
            if (source is MultiValueBigTablePointer bp)
                return new MultiValueBigTablePointer(this, bp.Row, bp.Column);
            return this.CreateNewPointer();
        }

        /// <inheritdoc />
        public override MultiValue Clone()
        {
            return new MultiValueBigTable(this.Name, this.MVUnitX, this.MVUnitY,
                this.columnHeaders.Select(x => x.Clone()), this.rowHeaders.Select(x => x.Clone()), this.values);
        }

        private void CheckIndex(int row, int column)
        {
            if (row < 0 || row >= this.rowHeaders.Count)
                throw new ArgumentOutOfRangeException(nameof(row));
            if (column < 0 || column >= this.columnHeaders.Count)
                throw new ArgumentOutOfRangeException(nameof(column));
        }

        private void SetData(IEnumerable<MultiValueBigTableHeader> columnHeaders, IEnumerable<MultiValueBigTableHeader> rowHeaders,
            IEnumerable<IEnumerable<double>> values, bool notify)
        {
            if (columnHeaders == null) throw new ArgumentNullException(nameof(columnHeaders));
            if (rowHeaders == null) throw new ArgumentNullException(nameof(rowHeaders));
            if (values == null) throw new ArgumentNullException(nameof(values));

            var cols = columnHeaders.ToList();
            var rows = rowHeaders.ToList();
            var data = values.Select(r => r == null ? null : r.ToList()).ToList();

            if (cols.Any(x => x == null) || rows.Any(x => x == null))
                throw new ArgumentException("Headers may not be null");
            if (data.Count != rows.Count)
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "{0} rows of values given for {1} row headers", data.Count, rows.Count), nameof(values));
            for (int i = 0; i < data.Count; i++)
            {
                if (data[i] == null || data[i].Count != cols.Count)
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                        "Row {0} has {1} values for {2} column headers", i, data[i] == null ? 0 : data[i].Count, cols.Count), nameof(values));
            }

            this.values = data;
            this.columnHeaders.Clear();
            cols.ForEach(x => this.columnHeaders.Add(x));
            this.rowHeaders.Clear();
            rows.ForEach(x => this.rowHeaders.Add(x));

            if (notify)
                this.NotifyValueChanged();
        }

        /// <summary>
        /// Points to one cell of a <see cref="MultiValueBigTable"/>
        /// </summary>
        public class MultiValueBigTablePointer : MultiValuePointer
        {
            private static readonly string[] axes = new string[] { "Row", "Column" };

            /// <summary>
            /// The table this pointer points into
            /// </summary>
            public MultiValueBigTable Table { get; }
            /// <summary>
            /// Zero-based row index
            /// </summary>
            public int Row { get; }
            /// <summary>
            /// Zero-based column index
            /// </summary>
            public int Column { get; }

            /// <inheritdoc />
            public override IReadOnlyList<string> OffsetAxes => axes;

            /// <summary>
            /// Creates a new pointer
            /// </summary>
            /// <param name="row">Zero-based row index</param>
            /// <param name="column">Zero-based column index</param>
            public MultiValueBigTablePointer(MultiValueBigTable table, int row, int column) : base(table)
            {
                this.Table = table;
                this.Row = row;
                this.Column = column;
            }

            /// <inheritdoc />
            public override double GetValue(double[] offsets)
            {
                if (offsets == null || offsets.Length != 2)
                    throw new ArgumentException("Two offsets are needed", nameof(offsets));
                // Offsets are whole cells; fractional offsets are rounded to the nearest cell
                int row = this.Row + (int)Math.Round(offsets[0]);
                int column = this.Column + (int)Math.Round(offsets[1]);
                if (row < 0 || row >= this.Table.Count(0) || column < 0 || column >= this.Table.Count(1))
                    return double.NaN;
                return this.Table[row, column];
            }

            /// <inheritdoc />
            public override bool IsSamePointer(MultiValuePointer other)
            {
                return other is MultiValueBigTablePointer bp && bp.Table == this.Table && bp.Row == this.Row && bp.Column == this.Column;
            }

            /// <inheritdoc />
            protected override string GetOffsetUnit(int axisIndex)
            {
                return Lang.CM_MV_DEFAULT_UNIT;
            }
        }
    }
}
