using SIMULTAN.UI.Controls.MouseFollowWindow;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// The window that follows the mouse during a move operation; its DataContext is a <see cref="PositionInputWindowVM"/>
    /// </summary>
    public partial class PositionInputWindow : MouseFollowWindowBase
    {
        public PositionInputWindow()
        {
            InitializeComponent();
        }
    }
}
