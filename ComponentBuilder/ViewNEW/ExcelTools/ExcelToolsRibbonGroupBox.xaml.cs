/*
 * Code-behind for a Fluent ribbon group box; its constructor only loads the content defined in its
 * XAML.
 */
using Fluent;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.ExcelTools
{
    /// <summary>
    /// Interaction logic for ExcelToolsRibbonGroupBox.xaml
    /// </summary>
    public partial class ExcelToolsRibbonGroupBox : RibbonGroupBox
    {
        public ExcelToolsRibbonGroupBox()
        {
            InitializeComponent();
        }
    }
}
