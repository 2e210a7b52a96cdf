using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// Shows a function value field and its graphs (data context: <see cref="EditMultiValueFunctionWidgetVM"/>)
    /// </summary>
    public partial class EditMultiValueFunctionWidget : UserControl
    {
        /// <summary>
        /// Creates the widget
        /// </summary>
        public EditMultiValueFunctionWidget()
        {
            InitializeComponent();
        }
    }
}
