// Stand-in for the Excel application (see Application.cs): the collection of open workbooks.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The open workbooks of an <see cref="Application"/>
    /// </summary>
    public class Workbooks
    {
        private readonly List<Workbook> workbooks = new List<Workbook>();

        /// <summary>
        /// Opens a workbook file (.xlsx or .xlsm)
        /// </summary>
        /// <param name="Filename">Path of the file</param>
        /// <returns>The workbook</returns>
        /// <exception cref="FileNotFoundException">When the file does not exist</exception>
        public Workbook Open(string Filename)
        {
            var workbook = new Workbook(this, Path.GetFullPath(Filename));
            this.workbooks.Add(workbook);
            return workbook;
        }

        /// <summary>
        /// Closes all workbooks without saving
        /// </summary>
        internal void Close()
        {
            foreach (var workbook in this.workbooks.ToList())
                workbook.Close(false);
        }

        internal void Remove(Workbook workbook)
        {
            this.workbooks.Remove(workbook);
        }
    }
}
