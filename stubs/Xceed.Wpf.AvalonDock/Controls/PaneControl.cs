// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: the view of a pane, a row of tabs above the views of
// its contents.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>
    /// Shows a pane: one tab per shown content (title, close or hide button) and the view of the selected
    /// content below. A click on a tab activates its content. The views of all contents stay in the pane, only the
    /// selected one is visible.
    /// </summary>
    internal class PaneControl : DockPanel
    {
        private static readonly Brush LineBrush = new SolidColorBrush(Color.FromRgb(0xCC, 0xCE, 0xDB));
        private static readonly Brush ActiveBrush = new SolidColorBrush(Color.FromRgb(0x00, 0x7A, 0xCC));
        private static readonly Brush HeaderBackground = new SolidColorBrush(Color.FromRgb(0xEE, 0xEE, 0xF2));

        private readonly DockingManager manager;
        private readonly WrapPanel headers = new WrapPanel();
        private readonly Grid body = new Grid();
        private readonly List<LayoutContent> watched = new List<LayoutContent>();
        private bool updating, updatePending;

        public PaneControl(ILayoutPane pane, DockingManager manager)
        {
            this.Pane = pane;
            this.manager = manager;

            Border headerBorder = new Border { Child = this.headers, Background = HeaderBackground, BorderBrush = LineBrush, BorderThickness = new Thickness(0, 0, 0, 1) };
            // The tab row sits on top for every pane in this stub, while AvalonDock's default
            // theme puts the tabs of anchorable panes below their content.
            DockPanel.SetDock(headerBorder, Dock.Top);
            this.Children.Add(headerBorder);
            this.Children.Add(new Border { Child = this.body, BorderBrush = LineBrush, BorderThickness = new Thickness(1, 0, 1, 1) });
        }

        public ILayoutPane Pane { get; }

        /// <summary>
        /// Shows the current contents of the pane
        /// </summary>
        public void Update()
        {
            // Making a view can activate its content, which asks for another update: run it after this one
            if (this.updating)
            {
                this.updatePending = true;
                return;
            }

            this.updating = true;
            try
            {
                do
                {
                    this.updatePending = false;
                    this.UpdateViews();
                }
                while (this.updatePending);
            }
            finally
            {
                this.updating = false;
            }
        }

        private void UpdateViews()
        {
            foreach (var content in this.watched)
                content.PropertyChanged -= Content_PropertyChanged;
            this.watched.Clear();
            this.headers.Children.Clear();

            List<UIElement> views = new List<UIElement>();
            foreach (var content in this.Pane.Children.OfType<LayoutContent>().ToList())
            {
                content.PropertyChanged += Content_PropertyChanged;
                this.watched.Add(content);
                if (content is LayoutAnchorable anchorable && !anchorable.IsVisible)
                    continue;

                this.headers.Children.Add(this.CreateHeader(content));
                LayoutContentControl view = this.manager.GetOrCreateLayoutItem(content).View;
                view.Visibility = content.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                views.Add(view);
            }

            foreach (var old in this.body.Children.Cast<UIElement>().Except(views).ToList())
                this.body.Children.Remove(old);
            foreach (var view in views)
            {
                if (!this.body.Children.Contains(view))
                {
                    if (view is FrameworkElement fe && fe.Parent is Panel oldPanel)
                        oldPanel.Children.Remove(view);
                    this.body.Children.Add(view);
                }
            }
        }

        /// <summary>
        /// Lets go of all contents (the pane has left the layout)
        /// </summary>
        public void Clear()
        {
            foreach (var content in this.watched)
                content.PropertyChanged -= Content_PropertyChanged;
            this.watched.Clear();
            this.headers.Children.Clear();
            this.body.Children.Clear();
        }

        private void Content_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(LayoutContent.IsSelected):
                case nameof(LayoutContent.IsActive):
                case nameof(LayoutAnchorable.IsVisible):
                    this.Update();
                    break;
            }
        }

        private UIElement CreateHeader(LayoutContent content)
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };

            TextBlock title = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(LayoutContent.Title)) { Source = content, TargetNullValue = content.ContentId ?? string.Empty });
            panel.Children.Add(title);

            System.Windows.Controls.Button close = new System.Windows.Controls.Button
            {
                Content = "\u00D7",
                Padding = new Thickness(3, 0, 3, 0),
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
                Focusable = false,
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = content is LayoutAnchorable ? "Hide" : "Close",
            };
            close.Click += (s, e) => this.manager.OnHeaderCloseClicked(content);
            panel.Children.Add(close);

            Border header = new Border
            {
                Child = panel,
                Padding = new Thickness(6, 2, 2, 2),
                Margin = new Thickness(0, 0, 1, 0),
                Background = content.IsActive ? ActiveBrush : (content.IsSelected ? Brushes.White : Brushes.Transparent),
            };
            if (content.IsActive)
                TextElement.SetForeground(header, Brushes.White);
            // A click on a tab only activates its content in this stub; unlike AvalonDock, a tab
            // cannot be dragged to move the content to another pane or a floating window.
            header.MouseLeftButtonDown += (s, e) => content.IsActive = true;
            return header;
        }
    }
}
