using System.Windows;

namespace SIMULTAN.UI.Controls.Windows
{
    /// <summary>
    /// Base class of the windows of the application. Gets its look from the theme.
    /// </summary>
    public class DTWindow : Window
    {
        static DTWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DTWindow), new FrameworkPropertyMetadata(typeof(DTWindow)));
        }
    }
}
