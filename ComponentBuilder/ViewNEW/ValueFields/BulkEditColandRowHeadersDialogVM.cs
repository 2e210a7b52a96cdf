using ParameterStructure.Values;
using SIMULTAN.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// ViewModel of the <see cref="BulkEditColandRowHeadersDialog"/>: the names and units of all column and row headers
    /// of a <see cref="MultiValueBigTable"/>, edited as copies and written into the table by <see cref="Edit"/>
    /// </summary>
    public class BulkEditColandRowHeadersDialogVM : ViewModelBase
    {
        /// <summary>
        /// The edited table
        /// </summary>
        public MultiValueBigTable Table { get; }

        /// <summary>
        /// The column headers (copies)
        /// </summary>
        public List<HeaderEntryVM> ColumnHeaders { get; }

        /// <summary>
        /// The row headers (copies)
        /// </summary>
        public List<HeaderEntryVM> RowHeaders { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="table">The table whose headers are edited</param>
        public BulkEditColandRowHeadersDialogVM(MultiValueBigTable table)
        {
            this.Table = table ?? throw new ArgumentNullException(nameof(table));
            this.ColumnHeaders = table.ColumnHeaders.Select((x, xi) => new HeaderEntryVM(xi, x.Name, x.Unit)).ToList();
            this.RowHeaders = table.RowHeaders.Select((x, xi) => new HeaderEntryVM(xi, x.Name, x.Unit)).ToList();
        }

        /// <summary>
        /// Writes the edited names and units into the headers of the table
        /// </summary>
        public void Edit()
        {
            Apply(this.ColumnHeaders, this.Table.ColumnHeaders);
            Apply(this.RowHeaders, this.Table.RowHeaders);
        }

        private static void Apply(List<HeaderEntryVM> entries, IReadOnlyList<MultiValueBigTableHeader> headers)
        {
            for (int i = 0; i < entries.Count && i < headers.Count; i++)
            {
                if (headers[i].Name != entries[i].Name)
                    headers[i].Name = entries[i].Name;
                if (headers[i].Unit != entries[i].Unit)
                    headers[i].Unit = entries[i].Unit;
            }
        }

        /// <summary>
        /// The editable copy of one header
        /// </summary>
        public class HeaderEntryVM
        {
            /// <summary>
            /// The index of the header in the table
            /// </summary>
            public int Index { get; }
            /// <summary>
            /// The name of the header
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// The unit of the header
            /// </summary>
            public string Unit { get; set; }

            /// <summary>
            /// Creates a copy of a header
            /// </summary>
            public HeaderEntryVM(int index, string name, string unit)
            {
                this.Index = index;
                this.Name = name;
                this.Unit = unit;
            }
        }
    }
}
