using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.PropertyEditor
{
    /// <summary>
    /// Interaktionslogik für PropertyEditorWidget.xaml
    /// </summary>
    public partial class PropertyEditorWidget : UserControl
    {
        /// <summary>
        /// Hosts the property editor view. The XAML contains only an empty grid.
        /// </summary>
        public PropertyEditorWidget()
        {
            InitializeComponent();
        }
    }
}
