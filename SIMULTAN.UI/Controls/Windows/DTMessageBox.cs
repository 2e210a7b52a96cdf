using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SIMULTAN.UI.Controls.Windows
{
    /// <summary>
    /// A message box in the look of the application
    /// </summary>
    public class DTMessageBox : DTBaseDialog
    {
        static DTMessageBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DTMessageBox), new FrameworkPropertyMetadata(typeof(DTMessageBox)));
        }

        /// <summary>
        /// The button the user has pressed. Holds the default result when the window is closed without a button.
        /// </summary>
        public MessageBoxResult Result { get; private set; }

        private DTMessageBox(string text, string caption, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            this.Title = caption ?? string.Empty;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.ResizeMode = ResizeMode.NoResize;
            this.MinWidth = 250;
            this.MaxWidth = 700;
            this.Result = defaultResult;

            var root = new DockPanel() { Margin = new Thickness(12) };

            var buttonPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 12, 0, 0),
            };
            DockPanel.SetDock(buttonPanel, Dock.Bottom);
            root.Children.Add(buttonPanel);

            var icon = GetIcon(image);
            if (icon != null)
            {
                var iconImage = new Image() { Source = icon, Width = 32, Height = 32, Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top };
                DockPanel.SetDock(iconImage, Dock.Left);
                root.Children.Add(iconImage);
            }

            root.Children.Add(new TextBlock() { Text = text ?? string.Empty, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });

            foreach (var result in ButtonResults(buttons))
            {
                var button = new Button()
                {
                    Content = result.ToString(),
                    MinWidth = 75,
                    Margin = new Thickness(6, 0, 0, 0),
                    IsDefault = result == defaultResult,
                    IsCancel = result == MessageBoxResult.Cancel || (buttons == MessageBoxButton.OK && result == MessageBoxResult.OK),
                };
                var buttonResult = result;
                button.Click += (s, e) =>
                {
                    this.Result = buttonResult;
                    this.CloseWithResult(buttonResult == MessageBoxResult.OK || buttonResult == MessageBoxResult.Yes);
                };
                buttonPanel.Children.Add(button);
            }

            this.Content = root;
        }

        /// <summary>
        /// Shows a message box
        /// </summary>
        /// <param name="owner">The owner window, or null</param>
        /// <param name="text">The message</param>
        /// <param name="caption">The title of the window</param>
        /// <param name="buttons">The buttons to show</param>
        /// <param name="image">The icon to show</param>
        /// <param name="defaultResult">The default button, and the result when the window is closed without pressing a button</param>
        /// <param name="topmost">When true, the message box stays above all other windows</param>
        /// <returns>The button the user has pressed, or <paramref name="defaultResult"/></returns>
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton buttons, MessageBoxImage image,
            MessageBoxResult defaultResult, bool topmost = false)
        {
            var box = new DTMessageBox(text, caption, buttons, image, defaultResult);
            box.Topmost = topmost;
            if (owner != null)
                box.Owner = owner;
            else
                box.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            box.ShowWindowDialog();
            return box.Result;
        }

        /// <summary>
        /// Returns the results of the buttons that belong to a <see cref="MessageBoxButton"/> value, in display order
        /// </summary>
        /// <param name="buttons">The buttons of the message box</param>
        public static IEnumerable<MessageBoxResult> ButtonResults(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.OKCancel:
                    return new[] { MessageBoxResult.OK, MessageBoxResult.Cancel };
                case MessageBoxButton.YesNo:
                    return new[] { MessageBoxResult.Yes, MessageBoxResult.No };
                case MessageBoxButton.YesNoCancel:
                    return new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel };
                default:
                    return new[] { MessageBoxResult.OK };
            }
        }

        private static ImageSource GetIcon(MessageBoxImage image)
        {
            System.Drawing.Icon icon = null;
            switch (image)
            {
                case MessageBoxImage.Error:
                    icon = System.Drawing.SystemIcons.Error;
                    break;
                case MessageBoxImage.Warning:
                    icon = System.Drawing.SystemIcons.Warning;
                    break;
                case MessageBoxImage.Question:
                    icon = System.Drawing.SystemIcons.Question;
                    break;
                case MessageBoxImage.Information:
                    icon = System.Drawing.SystemIcons.Information;
                    break;
            }
            if (icon == null)
                return null;
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
