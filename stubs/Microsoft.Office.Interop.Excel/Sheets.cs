// Stand-in for the Excel application (see Application.cs): the worksheets of a workbook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The worksheets of a <see cref="Workbook"/>; enumerating gives <see cref="Worksheet"/>s
    /// </summary>
    public class Sheets : IEnumerable
    {
        private readonly List<Worksheet> sheets;

        internal Sheets(List<Worksheet> sheets)
        {
            this.sheets = sheets;
        }

        /// <summary>
        /// Returns a worksheet (a <see cref="Worksheet"/>) by its name
        /// </summary>
        /// <param name="Index">The name of the sheet</param>
        /// <exception cref="ArgumentException">When the workbook has no sheet of this name</exception>
        public object this[object Index]
        {
            get
            {
                var sheet = this.sheets.FirstOrDefault(x => x.Name == Index as string);
                if (sheet == null)
                    throw new ArgumentException(string.Format("The workbook has no sheet \"{0}\"", Index), nameof(Index));
                return sheet;
            }
        }

        /// <inheritdoc/>
        public IEnumerator GetEnumerator()
        {
            return this.sheets.GetEnumerator();
        }
    }
}
