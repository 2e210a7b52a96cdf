// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: the item that stands for a document or anchorable in
// the view, styled by the manager's LayoutItemContainerStyle.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>
    /// Stands for a <see cref="LayoutContent"/> in the view. The manager's LayoutItemContainerStyle (or selector) is
    /// applied to it with the item itself as DataContext, so setters bind to <c>Model.X</c>, <see cref="Model"/> being
    /// the content's model. Title, ContentId, IsSelected, IsActive, CanClose and IconSource are kept in step with the
    /// layout content both ways.
    /// </summary>
    public abstract class LayoutItem : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(LayoutItem),
            new FrameworkPropertyMetadata(null, OnItemPropertyChanged));
        public static readonly DependencyProperty ContentIdProperty = DependencyProperty.Register("ContentId", typeof(string), typeof(LayoutItem),
            new FrameworkPropertyMetadata(null, OnItemPropertyChanged));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(LayoutItem),
            new FrameworkPropertyMetadata(false, OnItemPropertyChanged));
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(LayoutItem),
            new FrameworkPropertyMetadata(false, OnItemPropertyChanged));
        public static readonly DependencyProperty CanCloseProperty = DependencyProperty.Register("CanClose", typeof(bool), typeof(LayoutItem),
            new FrameworkPropertyMetadata(true, OnItemPropertyChanged));
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register("IconSource", typeof(ImageSource), typeof(LayoutItem),
            new FrameworkPropertyMetadata(null, OnItemPropertyChanged));
        public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register("CloseCommand", typeof(ICommand), typeof(LayoutItem),
            new FrameworkPropertyMetadata(null));

        /// <summary>Text of the tab</summary>
        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        /// <summary>Identifier of the content</summary>
        public string ContentId { get { return (string)GetValue(ContentIdProperty); } set { SetValue(ContentIdProperty, value); } }
        /// <summary>Whether the content is the selected tab of its pane</summary>
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
        /// <summary>Whether the content is the active content</summary>
        public bool IsActive { get { return (bool)GetValue(IsActiveProperty); } set { SetValue(IsActiveProperty, value); } }
        /// <summary>Whether the user can close the content</summary>
        public bool CanClose { get { return (bool)GetValue(CanCloseProperty); } set { SetValue(CanCloseProperty, value); } }
        /// <summary>Icon of the tab</summary>
        public ImageSource IconSource { get { return (ImageSource)GetValue(IconSourceProperty); } set { SetValue(IconSourceProperty, value); } }
        /// <summary>Command run by the close button of the tab instead of closing the content directly</summary>
        public ICommand CloseCommand { get { return (ICommand)GetValue(CloseCommandProperty); } set { SetValue(CloseCommandProperty, value); } }

        /// <summary>The layout content this item stands for</summary>
        public LayoutContent LayoutElement { get; private set; }
        /// <summary>The model shown: the layout content's Content</summary>
        public object Model { get { return this.LayoutElement == null ? null : this.LayoutElement.Content; } }
        /// <summary>The control hosting the view of the content</summary>
        public LayoutContentControl View { get; private set; }

        private bool syncing;

        private static readonly DependencyProperty[][] SyncedProperties = new[]
        {
            new[] { TitleProperty, LayoutContent.TitleProperty },
            new[] { ContentIdProperty, LayoutContent.ContentIdProperty },
            new[] { IsSelectedProperty, LayoutContent.IsSelectedProperty },
            new[] { IsActiveProperty, LayoutContent.IsActiveProperty },
            new[] { CanCloseProperty, LayoutContent.CanCloseProperty },
            new[] { IconSourceProperty, LayoutContent.IconSourceProperty },
        };

        /// <summary>
        /// Connects the item to its content and view and applies the style. Values the style sets go to the content,
        /// the others come from it.
        /// </summary>
        internal void Attach(LayoutContent element, LayoutContentControl view, Style style)
        {
            this.LayoutElement = element;
            this.View = view;
            view.LayoutItem = this;
            this.DataContext = this;

            if (style != null && (style.TargetType == null || style.TargetType.IsInstanceOfType(this)))
                this.Style = style;

            this.syncing = true;
            try
            {
                foreach (var pair in SyncedProperties)
                {
                    if (IsSetByStyleOrLocally(pair[0]))
                        element.SetValue(pair[1], this.GetValue(pair[0]));
                    else
                        this.SetCurrentValue(pair[0], element.GetValue(pair[1]));
                }
                this.AttachExtra(element);
            }
            finally
            {
                this.syncing = false;
            }

            element.PropertyChanged += Element_PropertyChanged;
        }

        /// <summary>
        /// Disconnects the item from its content
        /// </summary>
        internal void Detach()
        {
            if (this.LayoutElement != null)
                this.LayoutElement.PropertyChanged -= Element_PropertyChanged;
            this.View.LayoutItem = null;
        }

        /// <summary>
        /// Whether a property gets its value from the style or a local value rather than its default
        /// </summary>
        protected bool IsSetByStyleOrLocally(DependencyProperty property)
        {
            return DependencyPropertyHelper.GetValueSource(this, property).BaseValueSource > BaseValueSource.Default;
        }

        /// <summary>
        /// Connects further properties of a derived item; called once while attaching
        /// </summary>
        protected virtual void AttachExtra(LayoutContent element)
        {
        }

        /// <summary>
        /// Copies a changed property of the content into the item; derived items handle further properties
        /// </summary>
        protected virtual void OnElementPropertyChanged(string propertyName)
        {
        }

        private void Element_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.syncing)
                return;

            this.syncing = true;
            try
            {
                foreach (var pair in SyncedProperties)
                {
                    if (pair[1].Name == e.PropertyName && !Equals(this.GetValue(pair[0]), this.LayoutElement.GetValue(pair[1])))
                        this.SetCurrentValue(pair[0], this.LayoutElement.GetValue(pair[1]));
                }
                this.OnElementPropertyChanged(e.PropertyName);
            }
            finally
            {
                this.syncing = false;
            }
        }

        /// <summary>
        /// Copies a changed item property into the content
        /// </summary>
        protected void PushToElement(DependencyProperty elementProperty, object value)
        {
            if (this.syncing || this.LayoutElement == null)
                return;

            this.syncing = true;
            try
            {
                this.LayoutElement.SetValue(elementProperty, value);
            }
            finally
            {
                this.syncing = false;
            }
        }

        private static void OnItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LayoutItem item = (LayoutItem)d;
            foreach (var pair in SyncedProperties)
            {
                if (pair[0] == e.Property)
                    item.PushToElement(pair[1], e.NewValue);
            }
        }
    }

    /// <summary>
    /// The item of a <see cref="LayoutDocument"/>
    /// </summary>
    public class LayoutDocumentItem : LayoutItem
    {
    }

    /// <summary>
    /// The item of a <see cref="LayoutAnchorable"/>: its Visibility shows (Visible) or hides (Hidden, Collapsed) the
    /// anchorable, both ways.
    /// </summary>
    public class LayoutAnchorableItem : LayoutItem
    {
        public static readonly DependencyProperty HideCommandProperty = DependencyProperty.Register("HideCommand", typeof(ICommand), typeof(LayoutAnchorableItem),
            new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty CanHideProperty = DependencyProperty.Register("CanHide", typeof(bool), typeof(LayoutAnchorableItem),
            new FrameworkPropertyMetadata(true, OnCanHideChanged));

        static LayoutAnchorableItem()
        {
            VisibilityProperty.OverrideMetadata(typeof(LayoutAnchorableItem), new FrameworkPropertyMetadata(Visibility.Visible, OnVisibilityChanged));
        }

        /// <summary>Command run by the hide button of the tab instead of hiding the anchorable directly</summary>
        public ICommand HideCommand { get { return (ICommand)GetValue(HideCommandProperty); } set { SetValue(HideCommandProperty, value); } }
        /// <summary>Whether the user can hide the anchorable</summary>
        public bool CanHide { get { return (bool)GetValue(CanHideProperty); } set { SetValue(CanHideProperty, value); } }

        /// <summary>
        /// Connects Visibility and CanHide
        /// </summary>
        protected override void AttachExtra(LayoutContent element)
        {
            LayoutAnchorable anchorable = (LayoutAnchorable)element;
            if (this.IsSetByStyleOrLocally(VisibilityProperty))
                anchorable.IsVisible = this.Visibility == Visibility.Visible;
            else
                this.SetCurrentValue(VisibilityProperty, anchorable.IsVisible ? Visibility.Visible : Visibility.Hidden);

            if (this.IsSetByStyleOrLocally(CanHideProperty))
                anchorable.CanHide = this.CanHide;
            else
                this.SetCurrentValue(CanHideProperty, anchorable.CanHide);
        }

        /// <summary>
        /// Follows the anchorable's IsVisible
        /// </summary>
        protected override void OnElementPropertyChanged(string propertyName)
        {
            if (propertyName == nameof(LayoutAnchorable.IsVisible))
            {
                Visibility visibility = ((LayoutAnchorable)this.LayoutElement).IsVisible ? Visibility.Visible : Visibility.Hidden;
                if (visibility != this.Visibility)
                    this.SetCurrentValue(VisibilityProperty, visibility);
            }
        }

        private static void OnVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LayoutAnchorableItem)d).PushToElement(LayoutAnchorable.IsVisibleProperty, (Visibility)e.NewValue == Visibility.Visible);
        }

        private static void OnCanHideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LayoutAnchorableItem)d).PushToElement(LayoutAnchorable.CanHideProperty, e.NewValue);
        }
    }
}
