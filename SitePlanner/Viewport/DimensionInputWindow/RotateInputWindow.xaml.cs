using SIMULTAN.UI.Controls.MouseFollowWindow;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SitePlanner.Viewport.DimensionInputWindow
{
    /// <summary>
    /// Interaction logic for RotateInputWindow.xaml
    /// </summary>
    public partial class RotateInputWindow : MouseFollowWindowBase
    {
        /// <summary>
        /// Initializes the RotateInputwindow
        /// </summary>
        public RotateInputWindow()
        {
            // required to run
            InitializeComponent();
        }
    }

}
