using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;

namespace GeometryViewer.View.Controls
{
    /// <summary>
    /// Base class for the tool panes (anchorables) of the GeometryViewer window. The panes show their
    /// properties in the viewer's own property editor, so nothing is pushed to the property editor service
    /// of the host program.
    /// </summary>
    public class BaseToolWidgetVM : BaseDockWidgetVM
    {
        /// <summary>
        /// Creates a new tool widget
        /// </summary>
        /// <param name="contentId">Identifies the widget in the docking layout</param>
        public BaseToolWidgetVM(string contentId, IServicesProvider servicesProvider)
            : base(contentId, false, servicesProvider)
        {
        }
    }
}
