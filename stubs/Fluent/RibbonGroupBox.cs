// Stand-in for the outside ribbon library Fluent: a group of controls inside a ribbon tab, with its caption below.
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>
    /// A group of controls in a <see cref="RibbonTabItem"/>: the controls are its items, laid out in columns, with the
    /// <see cref="Header"/> below them.
    /// </summary>
    public class RibbonGroupBox : ItemsControl
    {
        static RibbonGroupBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonGroupBox), new FrameworkPropertyMetadata(typeof(RibbonGroupBox)));
        }

        public static readonly DependencyProperty HeaderProperty = RibbonProperties.HeaderProperty.AddOwner(typeof(RibbonGroupBox));
        /// <summary>Caption of the group</summary>
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
    }
}
