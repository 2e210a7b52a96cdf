// Stand-in for the outside ribbon library Fluent: a ribbon button, a WPF button that runs its command and shows its
// header.
using System.Windows;

namespace Fluent
{
    /// <summary>
    /// Ribbon button: a <see cref="System.Windows.Controls.Button"/> (Command, Click) showing <see cref="Header"/>.
    /// </summary>
    public class Button : System.Windows.Controls.Button
    {
        static Button()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Button), new FrameworkPropertyMetadata(typeof(Button)));
        }

        public static readonly DependencyProperty HeaderProperty = RibbonProperties.HeaderProperty.AddOwner(typeof(Button));
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(Button));
        public static readonly DependencyProperty SizeDefinitionProperty = RibbonProperties.SizeDefinitionProperty.AddOwner(typeof(Button));

        /// <summary>Caption of the control</summary>
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        /// <summary>Current display size</summary>
        public RibbonControlSize Size { get { return (RibbonControlSize)GetValue(SizeProperty); } set { SetValue(SizeProperty, value); } }
        /// <summary>Sizes of the control, e.g. "Large, Middle, Small"; the first one is used</summary>
        public string SizeDefinition { get { return (string)GetValue(SizeDefinitionProperty); } set { SetValue(SizeDefinitionProperty, value); } }
    }
}
