// Stand-in for the outside ribbon library Fluent: the backstage, a "File" button that opens its content over the whole
// window.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Fluent
{
    /// <summary>
    /// The backstage: shown as a button (<see cref="Header"/>) in the ribbon's menu place. While <see cref="IsOpen"/>
    /// its content (usually a <see cref="BackstageTabControl"/>) covers the window's content; a back button, Escape
    /// or a click on one of its ribbon <see cref="Button"/>s closes it.
    /// </summary>
    public class Backstage : ContentControl
    {
        static Backstage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Backstage), new FrameworkPropertyMetadata(typeof(Backstage)));
        }

        /// <summary>
        /// Creates a closed backstage
        /// </summary>
        public Backstage()
        {
            this.Unloaded += (s, e) => this.IsOpen = false;
        }

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(Backstage),
            new FrameworkPropertyMetadata("File"));
        /// <summary>Caption of the backstage button</summary>
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Backstage),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));
        /// <summary>Whether the backstage content is shown over the window</summary>
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }

        private BackstageAdorner adorner;

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Backstage backstage = (Backstage)d;
            if ((bool)e.NewValue)
                backstage.Show();
            else
                backstage.Hide();
        }

        private void Show()
        {
            Window window = Window.GetWindow(this);
            UIElement root = window == null ? null : window.Content as UIElement;
            AdornerLayer layer = root == null ? null : AdornerLayer.GetAdornerLayer(root);
            if (layer == null)
            {
                // Not in a window yet: nothing to cover
                this.IsOpen = false;
                return;
            }

            this.adorner = new BackstageAdorner(root, this);
            layer.Add(this.adorner);
            this.adorner.FocusContent();
        }

        private void Hide()
        {
            if (this.adorner == null)
                return;

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.adorner.AdornedElement);
            if (layer != null)
                layer.Remove(this.adorner);
            this.adorner.Detach();
            this.adorner = null;
        }

        /// <summary>
        /// Covers the window's content with the backstage content and a back button.
        /// </summary>
        private class BackstageAdorner : Adorner
        {
            private readonly Border child;
            private readonly ContentPresenter presenter;

            public BackstageAdorner(UIElement adornedElement, Backstage backstage) : base(adornedElement)
            {
                System.Windows.Controls.Button back = new System.Windows.Controls.Button
                {
                    Content = "\u2190",
                    FontSize = 18,
                    Width = 36,
                    Height = 36,
                    Margin = new Thickness(4),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    ToolTip = "Back",
                };
                back.Click += (s, e) => backstage.IsOpen = false;
                DockPanel.SetDock(back, Dock.Top);

                // A presenter shows the content without taking it from the backstage, which stays its logical parent
                this.presenter = new ContentPresenter();
                this.presenter.SetBinding(ContentPresenter.ContentProperty, new Binding("Content") { Source = backstage });

                DockPanel panel = new DockPanel();
                panel.Children.Add(back);
                panel.Children.Add(this.presenter);

                this.child = new Border { Background = Brushes.White, Child = panel, Focusable = true };
                this.child.KeyDown += (s, e) =>
                {
                    if (e.Key == Key.Escape)
                    {
                        backstage.IsOpen = false;
                        e.Handled = true;
                    }
                };
                // A ribbon button clicked in the backstage closes it before its command runs
                this.child.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
                {
                    if (e.OriginalSource is Button)
                        backstage.IsOpen = false;
                }));
                this.AddVisualChild(this.child);
            }

            public void FocusContent()
            {
                this.child.Focus();
            }

            public void Detach()
            {
                BindingOperations.ClearBinding(this.presenter, ContentPresenter.ContentProperty);
                this.presenter.Content = null;
                this.RemoveVisualChild(this.child);
            }

            protected override int VisualChildrenCount { get { return 1; } }

            protected override Visual GetVisualChild(int index) { return this.child; }

            protected override Size MeasureOverride(Size constraint)
            {
                this.child.Measure(this.AdornedElement.RenderSize);
                return this.AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                this.child.Arrange(new Rect(this.AdornedElement.RenderSize));
                return finalSize;
            }
        }
    }
}
