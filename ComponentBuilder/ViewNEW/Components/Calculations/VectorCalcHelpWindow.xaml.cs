/*
 * Code-behind for a help window derived from DTWindow that only loads its XAML-defined content.
 */
namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    using SIMULTAN.UI.Controls.Windows;
    using System.Windows;
    using System.Windows.Controls;


    public partial class VectorCalcHelpWindow : DTWindow
    {
        public VectorCalcHelpWindow()
        {
            InitializeComponent();
        }
    }
}
