/*
 * Code-behind whose only logic is loading the control's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace GeometryViewer.View.Viewport
{
    public partial class ViewCubeOverlay : UserControl
    {
        public ViewCubeOverlay()
        {
            this.InitializeComponent();
        }
    }
}
