// Stand-in for the outside ribbon library Fluent: a ribbon combo box, a plain WPF combo box.
namespace Fluent
{
    /// <summary>
    /// Ribbon combo box: a <see cref="System.Windows.Controls.ComboBox"/> with the look of a plain combo box.
    /// </summary>
    public class ComboBox : System.Windows.Controls.ComboBox
    {
    }
}
