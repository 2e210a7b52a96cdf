using System.Windows;
using System.Windows.Controls;

namespace GeometryViewer.View.MainWindow
{
    public partial class ViewRibbonTab : Fluent.RibbonTabItem
    {
        public ViewRibbonTab() : base()
        {
            // InitializeComponent loads the tab declared in the XAML.
            InitializeComponent();
        }
    }
}
