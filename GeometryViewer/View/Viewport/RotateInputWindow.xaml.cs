using SIMULTAN.UI.Controls.MouseFollowWindow;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// The window that follows the mouse during a rotate operation; its DataContext is a <see cref="RotateInputWindowVM"/>
    /// </summary>
    public partial class RotateInputWindow : MouseFollowWindowBase
    {
        public RotateInputWindow()
        {
            InitializeComponent();
        }
    }
}
