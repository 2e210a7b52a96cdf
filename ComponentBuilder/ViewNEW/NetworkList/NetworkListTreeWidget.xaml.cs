/*
 * Code-behind for the network list tree control; it only loads its XAML layout on top of
 * FastTreeView.
 */
using SIMULTAN.UI.Controls.FastTreeView;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.NetworkList
{
    /// <summary>
    /// Interaction logic for NetworkListTreeWidget.xaml
    /// </summary>
    public partial class NetworkListTreeWidget : FastTreeView
    {
        public NetworkListTreeWidget()
        {
            InitializeComponent();
        }
    }
}
