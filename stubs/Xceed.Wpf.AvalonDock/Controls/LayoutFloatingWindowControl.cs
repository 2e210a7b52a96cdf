// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: the window types of floating contents. This host docks
// every content (DockingManager.FloatingWindows stays empty), so no such window is made; the types exist for code that
// looks for them.
using System.Windows;

namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>
    /// A window holding floating contents
    /// </summary>
    public abstract class LayoutFloatingWindowControl : Window
    {
    }

    /// <summary>
    /// A window holding a floating document
    /// </summary>
    public class LayoutDocumentFloatingWindowControl : LayoutFloatingWindowControl
    {
        /// <summary>The item of the document in the window</summary>
        public LayoutItem RootDocumentLayoutItem { get; internal set; }
    }
}
