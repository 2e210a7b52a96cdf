using Fluent;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Parameters
{
    /// <summary>
    /// Interaction logic for ParameterListRibbonTab.xaml
    /// </summary>
    public partial class ParameterListRibbonTab : RibbonTabItem
    {
        /// <summary>
        /// Creates a new instance of <see cref="ParameterListRibbonTab"/>
        /// </summary>
        public ParameterListRibbonTab()
        {
            InitializeComponent();
        }
    }
}
