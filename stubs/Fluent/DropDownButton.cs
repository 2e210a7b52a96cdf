// Stand-in for the outside ribbon library Fluent: a ribbon button that opens a drop-down list of its items.
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>
    /// Button that shows its items (menu items, galleries, other controls) in a drop-down when clicked. A click on a
    /// menu item inside closes the drop-down.
    /// </summary>
    public class DropDownButton : ItemsControl
    {
        static DropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
        }

        /// <summary>
        /// Creates a new drop-down button
        /// </summary>
        public DropDownButton()
        {
            this.AddHandler(System.Windows.Controls.MenuItem.ClickEvent, new RoutedEventHandler((s, e) => this.IsDropDownOpen = false));
        }

        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(DropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>Whether the drop-down is shown</summary>
        public bool IsDropDownOpen { get { return (bool)GetValue(IsDropDownOpenProperty); } set { SetValue(IsDropDownOpenProperty, value); } }

        public static readonly DependencyProperty HeaderProperty = RibbonProperties.HeaderProperty.AddOwner(typeof(DropDownButton));
        public static readonly DependencyProperty IconProperty = RibbonProperties.IconProperty.AddOwner(typeof(DropDownButton));
        public static readonly DependencyProperty LargeIconProperty = RibbonProperties.LargeIconProperty.AddOwner(typeof(DropDownButton));
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(DropDownButton));
        public static readonly DependencyProperty SizeDefinitionProperty = RibbonProperties.SizeDefinitionProperty.AddOwner(typeof(DropDownButton));

        /// <summary>Caption of the control</summary>
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        /// <summary>Small icon (ImageSource, image path or visual)</summary>
        public object Icon { get { return GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        /// <summary>Large icon (ImageSource, image path or visual)</summary>
        public object LargeIcon { get { return GetValue(LargeIconProperty); } set { SetValue(LargeIconProperty, value); } }
        /// <summary>Current display size</summary>
        public RibbonControlSize Size { get { return (RibbonControlSize)GetValue(SizeProperty); } set { SetValue(SizeProperty, value); } }
        /// <summary>Sizes of the control, e.g. "Large, Middle, Small"; the first one is used</summary>
        public string SizeDefinition { get { return (string)GetValue(SizeDefinitionProperty); } set { SetValue(SizeDefinitionProperty, value); } }
    }
}
