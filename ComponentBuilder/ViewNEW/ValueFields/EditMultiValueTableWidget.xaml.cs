using ParameterStructure.Values;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// Interaction logic for EditMultiValueTableWidget.xaml
    /// </summary>
    public partial class EditMultiValueTableWidget : UserControl
    {
        /// <summary>
        /// Creates a new EditMultiValueTableWidget
        /// </summary>
        public EditMultiValueTableWidget()
        {
            // The view model is supplied from outside through DataContext.
            InitializeComponent();
        }
    }
}
