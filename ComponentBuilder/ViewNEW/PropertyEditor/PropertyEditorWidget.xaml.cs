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
        /// Hosts the property editor view: a PropertyEditorControl showing the groups of the PropertyEditorVM.
        /// </summary>
        public PropertyEditorWidget()
        {
            InitializeComponent();
        }
    }
}
