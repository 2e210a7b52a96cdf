// Stand-in for the outside ribbon library Fluent: the window that hosts a ribbon, a plain WPF window.
namespace Fluent
{
    /// <summary>
    /// Window that hosts a <see cref="Ribbon"/>. It behaves like a plain <see cref="System.Windows.Window"/>.
    /// </summary>
    public class RibbonWindow : System.Windows.Window
    {
    }
}
