// Stand-in for the Excel application (see Application.cs): the worksheets of a workbook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The worksheets of a <see cref="Workbook"/>
    /// </summary>
    public class Sheets : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> sheets;

        internal Sheets(List<Worksheet> sheets)
        {
            this.sheets = sheets;
        }

        /// <summary>
        /// Returns a worksheet by its name
        /// </summary>
        /// <param name="name">The name of the sheet</param>
        /// <exception cref="ArgumentException">When the workbook has no sheet of this name</exception>
        public Worksheet this[string name]
        {
            get
            {
                var sheet = this.sheets.FirstOrDefault(x => x.Name == name);
                if (sheet == null)
                    throw new ArgumentException(string.Format("The workbook has no sheet \"{0}\"", name), nameof(name));
                return sheet;
            }
        }

        /// <inheritdoc/>
        public IEnumerator<Worksheet> GetEnumerator()
        {
            return this.sheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
