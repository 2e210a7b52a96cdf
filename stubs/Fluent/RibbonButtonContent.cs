// Stand-in for the outside ribbon library Fluent: the icon-and-caption part that the templates of the ribbon buttons
// share.
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>
    /// Draws icon and caption of a ribbon button for its <see cref="Size"/>: large icon above the caption, small
    /// icon beside it, or the small icon alone. Used inside the templates of the ribbon buttons.
    /// </summary>
    public class RibbonButtonContent : Control
    {
        static RibbonButtonContent()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonButtonContent), new FrameworkPropertyMetadata(typeof(RibbonButtonContent)));
            FocusableProperty.OverrideMetadata(typeof(RibbonButtonContent), new FrameworkPropertyMetadata(false));
        }

        public static readonly DependencyProperty HeaderProperty = RibbonProperties.HeaderProperty.AddOwner(typeof(RibbonButtonContent));
        public static readonly DependencyProperty IconProperty = RibbonProperties.IconProperty.AddOwner(typeof(RibbonButtonContent));
        public static readonly DependencyProperty LargeIconProperty = RibbonProperties.LargeIconProperty.AddOwner(typeof(RibbonButtonContent));
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(RibbonButtonContent));

        /// <summary>Caption</summary>
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        /// <summary>Small icon</summary>
        public object Icon { get { return GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        /// <summary>Large icon</summary>
        public object LargeIcon { get { return GetValue(LargeIconProperty); } set { SetValue(LargeIconProperty, value); } }
        /// <summary>Display size</summary>
        public RibbonControlSize Size { get { return (RibbonControlSize)GetValue(SizeProperty); } set { SetValue(SizeProperty, value); } }
    }
}
