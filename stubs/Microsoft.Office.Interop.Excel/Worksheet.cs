// Stand-in for the Excel application (see Application.cs): a worksheet with its cell values.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A worksheet. Cells are addressed by row and column, both starting at 1.
    /// </summary>
    public class Worksheet
    {
        private readonly Dictionary<(int Row, int Column), object> values = new Dictionary<(int Row, int Column), object>();
        private readonly Dictionary<(int Row, int Column), object> changes = new Dictionary<(int Row, int Column), object>();

        /// <summary>
        /// The workbook of the sheet
        /// </summary>
        public Workbook Parent { get; }

        /// <summary>
        /// The name of the sheet
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// All cells of the sheet; a single cell is <c>Cells[row, column]</c>
        /// </summary>
        public Range Cells { get; }

        internal Worksheet(Workbook parent, string name)
        {
            this.Parent = parent;
            this.Name = name;
            this.Cells = new Range(this, 1, 1);
        }

        internal bool HasChanges { get { return this.changes.Count > 0; } }

        internal void Load(int row, int column, object value)
        {
            this.values[(row, column)] = value;
        }

        internal object GetValue(int row, int column)
        {
            return this.values.TryGetValue((row, column), out var value) ? value : null;
        }

        internal void SetValue(int row, int column, object value)
        {
            if (value == null)
                this.values.Remove((row, column));
            else
                this.values[(row, column)] = value;
            this.changes[(row, column)] = value;
        }

        internal List<KeyValuePair<(int Row, int Column), object>> TakeChanges()
        {
            var result = this.changes.ToList();
            this.changes.Clear();
            return result;
        }
    }
}
