/*
 * Code-behind for a WPF user control whose content is defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// Interaktionslogik für EditMultiValueBigTableWidget.xaml
    /// </summary>
    public partial class EditMultiValueBigTableWidget : UserControl
    {
        public EditMultiValueBigTableWidget()
        {
            // Must run first; it creates the elements defined in XAML.
            InitializeComponent();
        }
    }
}
