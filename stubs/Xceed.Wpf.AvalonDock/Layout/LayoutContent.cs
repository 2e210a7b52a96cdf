// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: the base of documents and anchorables, the things that
// the docking host shows.
using System.Windows;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Something shown by the docking host: its <see cref="Content"/> with a <see cref="Title"/> in the tab of its pane.
    /// </summary>
    public abstract class LayoutContent : LayoutElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(LayoutContent));
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(LayoutContent));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(LayoutContent),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsSelectedChanged));
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(LayoutContent),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsActiveChanged));

        /// <summary>Text of the tab</summary>
        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        /// <summary>Identifier used to find the content again, e.g. when a saved layout is loaded</summary>
        public string ContentId { get; set; }
        /// <summary>The element or model shown</summary>
        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        /// <summary>Whether the content is the selected tab of its pane</summary>
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
        /// <summary>Whether the content is the active content of the docking manager</summary>
        public bool IsActive { get { return (bool)GetValue(IsActiveProperty); } set { SetValue(IsActiveProperty, value); } }

        /// <summary>
        /// Whether the content is in a floating window. This host docks every content, so this is always false.
        /// </summary>
        public bool IsFloating { get { return false; } }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LayoutContent content = (LayoutContent)d;
            if ((bool)e.NewValue && content.Parent is ISelectionHost pane)
                pane.OnChildSelected(content);
            content.RaisePropertyChanged(nameof(IsSelected));
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LayoutContent content = (LayoutContent)d;
            if ((bool)e.NewValue)
                content.IsSelected = true;
            content.Manager?.OnContentIsActiveChanged(content);
            content.RaisePropertyChanged(nameof(IsActive));
        }
    }
}
