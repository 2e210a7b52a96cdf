// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: an anchorable (tool window).
using System.Windows;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// An anchorable (tool window): shown as a tab of a <see cref="LayoutAnchorablePane"/>. The user hides it through
    /// its tab; a hidden anchorable stays in its pane and comes back with <see cref="Show"/>.
    /// </summary>
    public class LayoutAnchorable : LayoutContent
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(LayoutAnchorable),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsVisibleChanged));
        public static readonly DependencyProperty CanHideProperty = DependencyProperty.Register("CanHide", typeof(bool), typeof(LayoutAnchorable),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Creates an anchorable; anchorables are hidden, not closed, by default
        /// </summary>
        public LayoutAnchorable()
        {
            this.CanClose = false;
        }

        /// <summary>Whether the anchorable is shown</summary>
        public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
        /// <summary>Whether the anchorable is hidden</summary>
        public bool IsHidden { get { return !this.IsVisible; } }
        /// <summary>Whether the user can hide the anchorable</summary>
        public bool CanHide { get { return (bool)GetValue(CanHideProperty); } set { SetValue(CanHideProperty, value); } }

        /// <summary>
        /// Hides the anchorable; it stays in its pane
        /// </summary>
        public void Hide()
        {
            this.IsVisible = false;
        }

        /// <summary>
        /// Shows the anchorable again and selects it in its pane
        /// </summary>
        public void Show()
        {
            this.IsVisible = true;
            this.IsSelected = true;
        }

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
            anchorable.RaisePropertyChanged(nameof(IsHidden));
            anchorable.NotifyLayoutChanged();
        }
    }
}
