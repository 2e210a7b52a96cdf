/*
 * OK/Cancel options dialog bound to an OptionsWindowVM; closing with a true dialog result runs the
 * apply, and a true reply cancels the close.
 */
using SIMULTAN.UI.Controls.Windows;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Options
{
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow : DTOkCancelDialog
    {
        private OptionsWindowVM vm;

        public OptionsWindow(OptionsWindowVM vm)
        {
            this.vm = vm;
            // DataContext is set before InitializeComponent so XAML bindings see the view model
            // from the start.
            this.DataContext = vm;

            InitializeComponent();
        }

        private void DialogBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.WindowDialogResult == true)
            {
                e.Cancel = this.vm.Apply();
            }
        }
    }
}
