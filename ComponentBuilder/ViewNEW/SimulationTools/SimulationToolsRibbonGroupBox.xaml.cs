/*
 * Code-behind of a Fluent ribbon group box whose content is defined in its XAML.
 */
namespace ComponentBuilder.ViewNEW.SimulationTools
{
    /// <summary>
    /// Interaction logic for SimulationToolsRibbonGroupBox.xaml
    /// </summary>
    public partial class SimulationToolsRibbonGroupBox : Fluent.RibbonGroupBox
    {
        public SimulationToolsRibbonGroupBox()
        {
            this.InitializeComponent();
        }
    }
}
