using SIMULTAN.UI.Controls.MouseFollowWindow;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// The window that follows the mouse during a scale operation; its DataContext is a <see cref="ScaleInputWindowVM"/>
    /// </summary>
    public partial class ScaleInputWindow : MouseFollowWindowBase
    {
        public ScaleInputWindow()
        {
            InitializeComponent();
        }
    }
}
