/*
 * Code-behind for a help window; the constructor only loads the content defined in the XAML, and
 * the class holds no state or logic of its own.
 */
using SIMULTAN.UI.Controls.Windows;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    /// <summary>
    /// Interaction logic for CalculationHelpWindow.xaml
    /// </summary>
    public partial class CalculationHelpWindow : DTWindow
    {
        public CalculationHelpWindow()
        {
            InitializeComponent();
        }
    }
}
