// Stand-in for the outside ribbon library Fluent: a ribbon toggle button, a WPF toggle button showing header and icon.
using System.Windows;

namespace Fluent
{
    /// <summary>
    /// Ribbon toggle button: a <see cref="System.Windows.Controls.Primitives.ToggleButton"/> (IsChecked, Command)
    /// showing <see cref="Header"/> and an icon.
    /// </summary>
    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        static ToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleButton), new FrameworkPropertyMetadata(typeof(ToggleButton)));
        }

        public static readonly DependencyProperty HeaderProperty = RibbonProperties.HeaderProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty IconProperty = RibbonProperties.IconProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty LargeIconProperty = RibbonProperties.LargeIconProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty SizeDefinitionProperty = RibbonProperties.SizeDefinitionProperty.AddOwner(typeof(ToggleButton));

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
