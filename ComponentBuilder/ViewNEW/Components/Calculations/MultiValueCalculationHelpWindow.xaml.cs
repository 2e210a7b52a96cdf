using SIMULTAN.UI.Controls.Windows;

namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    /// <summary>
    /// Shows the help pages of <see cref="MultiValueCalculationHelpWindowVM"/> for multi value calculations
    /// </summary>
    public partial class MultiValueCalculationHelpWindow : DTWindow
    {
        /// <summary>
        /// Creates a new help window
        /// </summary>
        public MultiValueCalculationHelpWindow()
        {
            this.DataContext = new MultiValueCalculationHelpWindowVM();
            InitializeComponent();
        }
    }
}
