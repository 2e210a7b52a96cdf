using System.Windows.Controls;

namespace SitePlanner.ValueMapping
{
    /// <summary>
    /// Interaction logic for ValueMappingWidget.xaml: the pane of the <see cref="ValueMappingToolVM"/>
    /// </summary>
    public partial class ValueMappingWidget : UserControl
    {
        /// <summary>
        /// Initializes the ValueMappingWidget
        /// </summary>
        public ValueMappingWidget()
        {
            InitializeComponent();
        }
    }
}
