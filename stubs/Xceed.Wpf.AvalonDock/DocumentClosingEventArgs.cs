// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: arguments of the DockingManager.DocumentClosing event.
using System.ComponentModel;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// Raised before a document is closed by the user; setting Cancel keeps it open.
    /// </summary>
    public class DocumentClosingEventArgs : CancelEventArgs
    {
        public DocumentClosingEventArgs(LayoutDocument document)
        {
            this.Document = document;
        }

        /// <summary>
        /// The document that is about to close
        /// </summary>
        public LayoutDocument Document { get; }
    }
}
