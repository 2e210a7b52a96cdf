// Stand-in for the outside ribbon library Fluent: a ribbon toggle button, a WPF toggle button showing its header.
using System.Windows;

namespace Fluent
{
    /// <summary>
    /// Ribbon toggle button: a <see cref="System.Windows.Controls.Primitives.ToggleButton"/> (IsChecked, Command)
    /// showing <see cref="Header"/>.
    /// </summary>
    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        static ToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleButton), new FrameworkPropertyMetadata(typeof(ToggleButton)));
        }

        public static readonly DependencyProperty HeaderProperty = RibbonProperties.HeaderProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty SizeDefinitionProperty = RibbonProperties.SizeDefinitionProperty.AddOwner(typeof(ToggleButton));

        /// <summary>Caption of the control</summary>
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        /// <summary>Sizes of the control, e.g. "Large, Middle, Small"; the first one is used</summary>
        public string SizeDefinition { get { return (string)GetValue(SizeDefinitionProperty); } set { SetValue(SizeDefinitionProperty, value); } }
    }
}
