// Stand-in for the Excel application that the program drives (a host program that is not available here). Workbooks are
// opened from their files and their cells are read for real; written cells stay in memory. What only Excel can do
// (running macros, reading the macro project, saving) throws NotSupportedException. The members have the names and
// shapes of Excel's interop library: untyped collections and indexers that return object.
using System;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The Excel application: holds the open workbooks
    /// </summary>
    public class Application
    {
        /// <summary>
        /// The open workbooks
        /// </summary>
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>
        /// Whether the application window is visible. The stand-in has no window.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Whether the application asks the user before closing changed workbooks. The stand-in never asks.
        /// </summary>
        public bool DisplayAlerts { get; set; } = true;

        /// <summary>
        /// Runs a macro. Only Microsoft Excel can run macros.
        /// </summary>
        /// <param name="Macro">Name of the macro</param>
        /// <returns>Never returns</returns>
        /// <exception cref="NotSupportedException">Always</exception>
        public object Run(object Macro)
        {
            throw new NotSupportedException(string.Format(
                "The macro \"{0}\" cannot be run: running Excel macros needs Microsoft Excel, which is not available here.", Macro));
        }

        /// <summary>
        /// Ends the application; nothing is saved
        /// </summary>
        public void Quit()
        {
        }
    }
}
