/*
 * OK/Cancel dialog for choosing a version, bound to whichever BaseVersionDialogVM it is given; the
 * view model is set after the XAML loads.
 */
using SIMULTAN.UI.Controls.Windows;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.PluginManagers.VersionDialog
{
    /// <summary>
    /// Interaction logic for SelectVersionDialog.xaml
    /// </summary>
    public partial class SelectVersionDialog : DTOkCancelDialog
    {
        public SelectVersionDialog(BaseVersionDialogVM vm)
        {
            InitializeComponent();
            this.DataContext = vm;
        }
    }
}
