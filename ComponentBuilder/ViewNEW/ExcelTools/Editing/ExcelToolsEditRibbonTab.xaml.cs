using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing
{
    /// <summary>
    /// Interaction logic for ExcelToolsEditRibbonTab.xaml
    /// </summary>
    public partial class ExcelToolsEditRibbonTab : Fluent.RibbonTabItem
    {
        public ExcelToolsEditRibbonTab()
        {
            // Loads the ribbon tab with its rule buttons from its XAML.
            InitializeComponent();
        }
    }
}
