using ParameterStructure.Values;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SIMULTAN.UI.Controls.MultiValueControls
{
    /// <summary>
    /// One row of a value field as shown in a grid: its header and its values
    /// </summary>
    public class MultiValueRow
    {
        /// <summary>The row header</summary>
        public string Header { get; }
        /// <summary>The index of the row</summary>
        public int Index { get; }
        /// <summary>The values of the row</summary>
        public IReadOnlyList<double> Values { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiValueRow"/> class
        /// </summary>
        /// <param name="header">The row header</param>
        /// <param name="index">The index of the row</param>
        /// <param name="values">The values of the row</param>
        public MultiValueRow(string header, int index, IReadOnlyList<double> values)
        {
            this.Header = header;
            this.Index = index;
            this.Values = values;
        }
    }

    /// <summary>
    /// Base class of the read-only grids that show value fields. Derived classes create the rows and columns.
    /// The selected cell is available as <see cref="SelectedRow"/> and <see cref="SelectedColumn"/>.
    /// </summary>
    public abstract class MultiValueGridBase : DataGrid
    {
        /// <summary>
        /// The row of the selected cell (-1 when none is selected)
        /// </summary>
        public int SelectedRow
        {
            get { return (int)GetValue(SelectedRowProperty); }
            set { SetValue(SelectedRowProperty, value); }
        }
        /// <summary>Dependency property of <see cref="SelectedRow"/></summary>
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
        /// <summary>Dependency property of <see cref="SelectedColumn"/></summary>
        public static readonly DependencyProperty SelectedColumnProperty =
            DependencyProperty.Register(nameof(SelectedColumn), typeof(int), typeof(MultiValueGridBase),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Raised when the user double-clicks a value cell
        /// </summary>
        public event EventHandler ValueDoubleClick;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiValueGridBase"/> class
        /// </summary>
        protected MultiValueGridBase()
        {
            this.AutoGenerateColumns = false;
            this.IsReadOnly = true;
            this.CanUserAddRows = false;
            this.CanUserSortColumns = false;
            this.SelectionUnit = DataGridSelectionUnit.Cell;
            this.SelectionMode = DataGridSelectionMode.Single;
            this.EnableColumnVirtualization = true;
            this.EnableRowVirtualization = true;
        }

        /// <summary>
        /// Shows rows and column headers in the grid
        /// </summary>
        /// <param name="columnHeaders">The headers of the value columns</param>
        /// <param name="rows">The rows</param>
        protected void Fill(IReadOnlyList<string> columnHeaders, IEnumerable<MultiValueRow> rows)
        {
            this.Columns.Clear();
            this.Columns.Add(new DataGridTextColumn() { Header = string.Empty, Binding = new Binding(nameof(MultiValueRow.Header)) });
            for (int i = 0; i < columnHeaders.Count; i++)
                this.Columns.Add(new DataGridTextColumn() { Header = columnHeaders[i], Binding = new Binding(nameof(MultiValueRow.Values) + "[" + i + "]") });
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
    /// Shows a <see cref="MultiValueBigTable"/>. Without a <see cref="Table"/>, the Table property of the data context is shown.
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
        /// <summary>Dependency property of <see cref="Table"/></summary>
        public static readonly DependencyProperty TableProperty =
            DependencyProperty.Register(nameof(Table), typeof(MultiValueBigTable), typeof(MultiValueBigTableControl),
                new PropertyMetadata(null, (d, e) => ((MultiValueBigTableControl)d).Rebuild()));

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiValueBigTableControl"/> class
        /// </summary>
        public MultiValueBigTableControl()
        {
            this.SetBinding(TableProperty, new Binding("Table"));
            this.SetBinding(SelectedRowProperty, new Binding("SelectedRow") { Mode = BindingMode.TwoWay });
            this.SetBinding(SelectedColumnProperty, new Binding("SelectedColumn") { Mode = BindingMode.TwoWay });
        }

        private void Rebuild()
        {
            var table = this.Table;
            if (table == null)
            {
                this.Fill(new string[0], new MultiValueRow[0]);
                return;
            }

            var columns = table.ColumnHeaders.Select(x => x.Name).ToList();
            var rows = table.RowHeaders.Select((header, r) => new MultiValueRow(header.Name, r, table.GetRow(r)));
            this.Fill(columns, rows);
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
        /// <summary>Dependency property of <see cref="Table"/></summary>
        public static readonly DependencyProperty TableProperty =
            DependencyProperty.Register(nameof(Table), typeof(MultiValueTable), typeof(MultiValueTableControl),
                new PropertyMetadata(null, (d, e) => ((MultiValueTableControl)d).Rebuild()));

        private void Rebuild()
        {
            var table = this.Table;
            if (table == null || table.ZAxis.Count == 0)
            {
                this.Fill(new string[0], new MultiValueRow[0]);
                return;
            }

            var columns = table.XAxis.Select(x => x.ToString()).ToList();
            var rows = table.YAxis.Select((y, yi) => new MultiValueRow(y.ToString(), yi,
                Enumerable.Range(0, table.XAxis.Count).Select(xi => table[xi, yi, 0]).ToList()));
            this.Fill(columns, rows);
        }
    }
}
