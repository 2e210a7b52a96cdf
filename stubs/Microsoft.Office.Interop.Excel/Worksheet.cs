// Stand-in for the Excel application (see Application.cs): a worksheet with its cell values.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A worksheet. Cells are addressed by row and column, both starting at 1.
    /// </summary>
    public class Worksheet
    {
        private readonly Dictionary<(int Row, int Column), object> values = new Dictionary<(int Row, int Column), object>();

        /// <summary>
        /// The name of the sheet
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// All cells of the sheet; a single cell is <c>Cells[row, column]</c>
        /// </summary>
        public Range Cells { get; }

        internal Worksheet(string name)
        {
            this.Name = name;
            this.Cells = new Range(this, 1, 1);
        }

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
        }
    }
}
