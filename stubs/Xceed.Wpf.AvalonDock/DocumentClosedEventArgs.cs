// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: arguments of the DockingManager.DocumentClosed event.
using System;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// Raised after a document has been closed and removed from the layout.
    /// </summary>
    public class DocumentClosedEventArgs : EventArgs
    {
        public DocumentClosedEventArgs(LayoutDocument document)
        {
            this.Document = document;
        }

        /// <summary>
        /// The document that has been closed
        /// </summary>
        public LayoutDocument Document { get; }
    }
}
