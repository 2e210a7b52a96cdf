// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: an anchorable (tool window).
using System.Windows;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// An anchorable (tool window): shown as a tab of a <see cref="LayoutAnchorablePane"/>. The user hides it through
    /// its tab; a hidden anchorable stays in its pane.
    /// </summary>
    public class LayoutAnchorable : LayoutContent
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(LayoutAnchorable),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsVisibleChanged));

        /// <summary>Whether the anchorable is shown</summary>
        public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }

        private static void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LayoutAnchorable anchorable = (LayoutAnchorable)d;
            if (!(bool)e.NewValue)
            {
                anchorable.IsActive = false;
                anchorable.IsSelected = false;
            }
            (anchorable.Parent as ISelectionHost)?.EnsureSelection();
            anchorable.RaisePropertyChanged(nameof(IsVisible));
            anchorable.NotifyLayoutChanged();
        }
    }
}
