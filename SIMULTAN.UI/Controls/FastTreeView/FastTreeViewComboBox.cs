using System.Windows.Controls;

namespace SIMULTAN.UI.Controls.FastTreeView
{
    /// <summary>
    /// A combo box that offers the items of a tree (e.g. the layers in the ribbon of the geometry viewer)
    /// </summary>
    public class FastTreeViewComboBox : ComboBox
    {
    }
}
