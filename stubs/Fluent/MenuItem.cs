// Stand-in for the outside ribbon library Fluent: a ribbon menu item (for drop-down buttons), a WPF menu item.
namespace Fluent
{
    /// <summary>
    /// Menu item for drop-down buttons and the application menu: a <see cref="System.Windows.Controls.MenuItem"/>
    /// (Header, Icon, Command, Click) with its default look.
    /// </summary>
    public class MenuItem : System.Windows.Controls.MenuItem
    {
    }
}
