using System.Windows;

namespace ComponentBuilder.ViewNEW.ExcelTools.Preview
{
    /// <summary>
    /// Interaction logic for ExcelToolPreviewWindow.xaml
    /// </summary>
    public partial class ExcelToolPreviewWindow : SIMULTAN.UI.Controls.Windows.DTWindow
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ExcelToolPreviewWindow"/>
        /// </summary>
        /// <param name="vm">The ViewModel of the window</param>
        public ExcelToolPreviewWindow(ExcelToolPreviewWindowVM vm)
        {
            // The DataContext is set before InitializeComponent so that bindings resolve against
            // the ViewModel as the XAML is loaded.
            this.DataContext = vm;
            InitializeComponent();
        }
    }
}
