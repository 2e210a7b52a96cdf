// Stand-in for the Excel application (see Application.cs): the collection of open workbooks.
using System.IO;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Opens the workbooks of an <see cref="Application"/>
    /// </summary>
    public class Workbooks
    {
        /// <summary>
        /// Opens a workbook file (.xlsx or .xlsm)
        /// </summary>
        /// <param name="Filename">Path of the file</param>
        public Workbook Open(string Filename)
        {
            return new Workbook(Path.GetFullPath(Filename));
        }
    }
}
