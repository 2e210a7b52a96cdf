/*
 * Code-behind for a Fluent ribbon tab: the constructor loads its XAML content, and a button click
 * handler reads the tab's data context.
 */
using Fluent;
using GeometryViewer.View.Controls;
using SIMULTAN.UI;
using System.Windows;
using System.Windows.Controls;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.FastTreeView;

namespace GeometryViewer.View.MainWindow
{
    /// <summary>
    /// Interaction logic for HomeRibbonTab.xaml
    /// </summary>
    public partial class HomeRibbonTab : RibbonTabItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HomeRibbonTab()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A direct cast, so a DataContext of another type throws InvalidCastException, while a
            // null DataContext gives null.
            var vm = (HomeRibbonVM)DataContext;
        }
    }
}
