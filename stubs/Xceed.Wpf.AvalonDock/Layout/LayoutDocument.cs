// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: a document.
namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// A document: shown as a tab of a <see cref="LayoutDocumentPane"/>, closed by the user through its tab.
    /// </summary>
    public class LayoutDocument : LayoutContent
    {
    }
}
