using SIMULTAN.UI.Controls.Windows;

namespace ComponentBuilder.ViewNEW.Terms
{
    /// <summary>
    /// Interaction logic for TermsDialog.xaml
    /// </summary>
    public partial class TermsDialog : DTCheckBoxedOkCancelDialog
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TermsDialog"/> class.
        /// </summary>
        public TermsDialog(bool isCheckBoxTicked)
        {
            // Set before InitializeComponent, so any XAML value for IsCheckBoxTicked would
            // override it.
            this.IsCheckBoxTicked = isCheckBoxTicked;
            InitializeComponent();
        }
    }
}
