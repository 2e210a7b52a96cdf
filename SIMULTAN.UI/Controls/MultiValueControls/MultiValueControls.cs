using ParameterStructure.Values;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace SIMULTAN.UI.Controls.MultiValueControls
{
    /// <summary>
    /// One row of a value field as shown in a grid: its header and its values
    /// </summary>
    public class MultiValueRow
    {
        private readonly List<double> values;
        private readonly Action<int, int, double> write;

        /// <summary>The row header</summary>
        public string Header { get; }
        /// <summary>The index of the row</summary>
        public int Index { get; }

        /// <summary>
        /// The value in a column. Setting it (an edited cell) writes the value to the value field.
        /// </summary>
        /// <param name="column">The index of the column</param>
        public double this[int column]
        {
            get { return this.values[column]; }
            set
            {
                this.values[column] = value;
                this.write(this.Index, column, value);
            }
        }

        /// <param name="values">The values of the row</param>
        /// <param name="write">Writes an edited value (row, column, value) to the value field</param>
        public MultiValueRow(string header, int index, IEnumerable<double> values, Action<int, int, double> write)
        {
            this.Header = header;
            this.Index = index;
            this.values = values.ToList();
            this.write = write;
        }
    }

    /// <summary>
    /// Base class of the grids that show value fields. Derived classes create the rows and columns. The grid follows
    /// changes of its field; it is read-only unless <see cref="DataGrid.IsReadOnly"/> is set to false, then edited cells
    /// are written to the field. The selected cell is available as <see cref="SelectedRow"/> and <see cref="SelectedColumn"/>.
    /// </summary>
    public abstract class MultiValueGridBase : DataGrid
    {
        private MultiValue followedField = null;
        private List<INotifyPropertyChanged> followedHeaders = new List<INotifyPropertyChanged>();
        private bool isWritingValue = false;
        private bool rebuildPending = false;

        /// <summary>
        /// The row of the selected cell (-1 when none is selected)
        /// </summary>
        public int SelectedRow
        {
            get { return (int)GetValue(SelectedRowProperty); }
            set { SetValue(SelectedRowProperty, value); }
        }
        public static readonly DependencyProperty SelectedRowProperty =
            DependencyProperty.Register(nameof(SelectedRow), typeof(int), typeof(MultiValueGridBase),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The column of the selected cell (-1 when none is selected)
        /// </summary>
        public int SelectedColumn
        {
            get { return (int)GetValue(SelectedColumnProperty); }
            set { SetValue(SelectedColumnProperty, value); }
        }
        public static readonly DependencyProperty SelectedColumnProperty =
            DependencyProperty.Register(nameof(SelectedColumn), typeof(int), typeof(MultiValueGridBase),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Raised when the user double-clicks a value cell
        /// </summary>
        public event EventHandler ValueDoubleClick;

        protected MultiValueGridBase()
        {
            this.AutoGenerateColumns = false;
            this.IsReadOnly = true;
            this.CanUserAddRows = false;
            this.CanUserDeleteRows = false;
            this.CanUserSortColumns = false;
            // Columns are addressed by their display index
            this.CanUserReorderColumns = false;
            this.SelectionUnit = DataGridSelectionUnit.Cell;
            this.SelectionMode = DataGridSelectionMode.Single;
            this.EnableColumnVirtualization = true;
            this.EnableRowVirtualization = true;

            // Only a shown grid follows its field, so a closed editor is not kept alive by the field
            this.Loaded += (s, e) => this.Rebuild();
            this.Unloaded += (s, e) => this.Follow(null, new INotifyPropertyChanged[0]);
        }

        /// <summary>
        /// Shows the current content of the field
        /// </summary>
        protected abstract void Rebuild();

        /// <summary>
        /// Writes an edited value to the field
        /// </summary>
        /// <param name="row">The row of the cell</param>
        /// <param name="column">The column of the cell (without the header column)</param>
        /// <param name="value">The new value</param>
        protected abstract void WriteValue(int row, int column, double value);

        /// <summary>
        /// Rebuilds the grid when the values of the field or one of the given headers change
        /// </summary>
        /// <param name="field">The field shown, or null</param>
        /// <param name="headers">The headers shown</param>
        protected void Follow(MultiValue field, IEnumerable<INotifyPropertyChanged> headers)
        {
            if (this.followedField != null)
                this.followedField.ValueChanged -= this.Field_ValueChanged;
            this.followedHeaders.ForEach(x => x.PropertyChanged -= this.Header_PropertyChanged);

            this.followedField = field;
            this.followedHeaders = headers.ToList();
            if (field != null)
                field.ValueChanged += this.Field_ValueChanged;
            this.followedHeaders.ForEach(x => x.PropertyChanged += this.Header_PropertyChanged);
        }

        private void Field_ValueChanged(object sender, EventArgs e)
        {
            // A value edited in this grid is shown already
            if (!this.isWritingValue)
                this.ScheduleRebuild();
        }

        private void Header_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.ScheduleRebuild();
        }

        private void ScheduleRebuild()
        {
            // Many changes in a row (e.g. all headers edited at once) rebuild the grid once
            if (this.rebuildPending)
                return;
            this.rebuildPending = true;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.rebuildPending = false;
                this.Rebuild();
            }), DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Writes a value edited in this grid to the field (see <see cref="WriteValue"/>)
        /// </summary>
        /// <param name="row">The row of the cell</param>
        /// <param name="column">The column of the cell (without the header column)</param>
        /// <param name="value">The new value</param>
        protected void WriteCell(int row, int column, double value)
        {
            this.isWritingValue = true;
            try
            {
                this.WriteValue(row, column, value);
            }
            finally
            {
                this.isWritingValue = false;
            }
        }

        /// <summary>
        /// Shows rows and column headers in the grid
        /// </summary>
        /// <param name="columnHeaders">The headers of the value columns</param>
        protected void Fill(IReadOnlyList<string> columnHeaders, IEnumerable<MultiValueRow> rows)
        {
            this.Columns.Clear();
            this.Columns.Add(new DataGridTextColumn() { Header = string.Empty, Binding = new Binding(nameof(MultiValueRow.Header)), IsReadOnly = true });
            for (int i = 0; i < columnHeaders.Count; i++)
                this.Columns.Add(new DataGridTextColumn() { Header = columnHeaders[i], Binding = new Binding("[" + i + "]") });
            this.ItemsSource = rows.ToList();
        }

        /// <inheritdoc />
        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            var cell = this.CurrentCell;
            if (cell.Item is MultiValueRow row && cell.Column != null && cell.Column.DisplayIndex > 0)
            {
                this.SelectedRow = row.Index;
                this.SelectedColumn = cell.Column.DisplayIndex - 1;
            }
            else
            {
                this.SelectedRow = -1;
                this.SelectedColumn = -1;
            }
        }

        /// <inheritdoc />
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (this.SelectedRow >= 0 && this.SelectedColumn >= 0)
                this.ValueDoubleClick?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Shows a <see cref="MultiValueBigTable"/>
    /// </summary>
    public class MultiValueBigTableControl : MultiValueGridBase
    {
        /// <summary>
        /// The table to show
        /// </summary>
        public MultiValueBigTable Table
        {
            get { return (MultiValueBigTable)GetValue(TableProperty); }
            set { SetValue(TableProperty, value); }
        }
        public static readonly DependencyProperty TableProperty =
            DependencyProperty.Register(nameof(Table), typeof(MultiValueBigTable), typeof(MultiValueBigTableControl),
                new PropertyMetadata(null, (d, e) => ((MultiValueBigTableControl)d).Rebuild()));

        /// <inheritdoc />
        protected override void Rebuild()
        {
            var table = this.Table;
            if (table == null)
            {
                this.Follow(null, new INotifyPropertyChanged[0]);
                this.Fill(new string[0], new MultiValueRow[0]);
                return;
            }

            this.Follow(table, table.ColumnHeaders.Concat(table.RowHeaders));
            var columns = table.ColumnHeaders.Select(x => x.Name).ToList();
            var rows = table.RowHeaders.Select((header, r) => new MultiValueRow(header.Name, r, table.GetRow(r), this.WriteCell));
            this.Fill(columns, rows);
        }

        /// <inheritdoc />
        protected override void WriteValue(int row, int column, double value)
        {
            this.Table[row, column] = value;
        }
    }

    /// <summary>
    /// Shows the first layer of a <see cref="MultiValueTable"/>: a row per Y value, a column per X value
    /// </summary>
    public class MultiValueTableControl : MultiValueGridBase
    {
        /// <summary>
        /// The table to show
        /// </summary>
        public MultiValueTable Table
        {
            get { return (MultiValueTable)GetValue(TableProperty); }
            set { SetValue(TableProperty, value); }
        }
        public static readonly DependencyProperty TableProperty =
            DependencyProperty.Register(nameof(Table), typeof(MultiValueTable), typeof(MultiValueTableControl),
                new PropertyMetadata(null, (d, e) => ((MultiValueTableControl)d).Rebuild()));

        /// <inheritdoc />
        protected override void Rebuild()
        {
            var table = this.Table;
            this.Follow(table, new INotifyPropertyChanged[0]);
            if (table == null || table.ZAxis.Count == 0)
            {
                this.Fill(new string[0], new MultiValueRow[0]);
                return;
            }

            var columns = table.XAxis.Select(x => x.ToString()).ToList();
            var rows = table.YAxis.Select((y, yi) => new MultiValueRow(y.ToString(), yi,
                Enumerable.Range(0, table.XAxis.Count).Select(xi => table[xi, yi, 0]), this.WriteCell));
            this.Fill(columns, rows);
        }

        /// <inheritdoc />
        protected override void WriteValue(int row, int column, double value)
        {
            this.Table[column, row, 0] = value;
        }
    }
}
