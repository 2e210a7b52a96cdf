using System.Windows;
using System.Windows.Input;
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

        public PopupMenuButton()
        {
            // The template's toggle button handles the left click; OnMouseUp still hears of it
            this.AddHandler(MouseUpEvent, new MouseButtonEventHandler((s, e) => { if (e.Handled && (this.GetTemplateChild("PART_Button") as UIElement)?.IsMouseOver == true) this.OnMouseUp(e); }), true);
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
