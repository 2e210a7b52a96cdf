// Stand-in for the Excel application (see Application.cs): the collection of open workbooks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The open workbooks of an <see cref="Application"/>
    /// </summary>
    public class Workbooks : IEnumerable<Workbook>
    {
        private readonly List<Workbook> workbooks = new List<Workbook>();

        /// <summary>
        /// Number of open workbooks
        /// </summary>
        public int Count { get { return this.workbooks.Count; } }

        /// <summary>
        /// Opens a workbook file (.xlsx or .xlsm)
        /// </summary>
        /// <param name="filename">Path of the file</param>
        /// <returns>The workbook</returns>
        /// <exception cref="FileNotFoundException">When the file does not exist</exception>
        public Workbook Open(string filename)
        {
            var workbook = new Workbook(this, Path.GetFullPath(filename));
            this.workbooks.Add(workbook);
            return workbook;
        }

        /// <summary>
        /// Closes all workbooks without saving
        /// </summary>
        public void Close()
        {
            foreach (var workbook in this.workbooks.ToList())
                workbook.Close(false);
        }

        internal void Remove(Workbook workbook)
        {
            this.workbooks.Remove(workbook);
        }

        /// <inheritdoc/>
        public IEnumerator<Workbook> GetEnumerator()
        {
            return this.workbooks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
