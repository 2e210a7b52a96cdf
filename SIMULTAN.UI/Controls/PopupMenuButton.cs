using System.Windows;
using System.Windows.Controls;

namespace SIMULTAN.UI.Controls
{
    /// <summary>
    /// A button that opens a popup with its items (e.g. a menu). The button shows the <see cref="HeaderedItemsControl.Header"/>.
    /// </summary>
    public class PopupMenuButton : HeaderedItemsControl
    {
        static PopupMenuButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupMenuButton), new FrameworkPropertyMetadata(typeof(PopupMenuButton)));
        }

        /// <summary>
        /// Gets or sets whether the popup is open
        /// </summary>
        public bool IsPopupOpen
        {
            get { return (bool)GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }
        public static readonly DependencyProperty IsPopupOpenProperty =
            DependencyProperty.Register(nameof(IsPopupOpen), typeof(bool), typeof(PopupMenuButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
    }
}
