/*
 * Ribbon group box whose content is defined in its XAML; the constructor only loads that markup.
 */
using Fluent;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.MainWindowContent.OldUI
{
    /// <summary>
    /// Interaction logic for OldUIRibbonGroupBox.xaml
    /// </summary>
    public partial class OldUIRibbonGroupBox : RibbonGroupBox
    {
        public OldUIRibbonGroupBox()
        {
            InitializeComponent();
        }
    }
}
