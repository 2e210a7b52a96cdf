using SIMULTAN.UI.Controls.MouseFollowWindow;

namespace SitePlanner.Viewport.DimensionInputWindow
{
    /// <summary>
    /// Interaction logic for PositionInputWindow.xaml: the window that follows the mouse while a building is moved
    /// (data context: <see cref="PositionInputWindowVM"/>)
    /// </summary>
    public partial class PositionInputWindow : MouseFollowWindowBase
    {
        /// <summary>
        /// Initializes the PositionInputWindow
        /// </summary>
        public PositionInputWindow()
        {
            InitializeComponent();
        }
    }
}
