using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SIMULTAN.UI.Controls
{
    /// <summary>
    /// A text box that shows a placeholder text while it is empty, and a red frame while <see cref="IsValid"/> is false
    /// </summary>
    public class PlaceholderTextBox : TextBox
    {
        static PlaceholderTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlaceholderTextBox), new FrameworkPropertyMetadata(typeof(PlaceholderTextBox)));
        }

        /// <summary>
        /// The text shown while the text box is empty
        /// </summary>
        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }
        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.Register(nameof(Placeholder), typeof(string), typeof(PlaceholderTextBox), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Gets or sets whether the input is valid. Typing resets it to true.
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register(nameof(IsValid), typeof(bool), typeof(PlaceholderTextBox), new PropertyMetadata(true));

        /// <inheritdoc />
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            SetCurrentValue(IsValidProperty, true);
        }
    }

    /// <summary>
    /// A password box that shows a placeholder text while it is empty, and a red frame while <see cref="IsValid"/> is false.
    /// The password is read from <see cref="PasswordBox"/>.
    /// </summary>
    public class PlaceholderPasswordBox : Control
    {
        static PlaceholderPasswordBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlaceholderPasswordBox), new FrameworkPropertyMetadata(typeof(PlaceholderPasswordBox)));
            FocusableProperty.OverrideMetadata(typeof(PlaceholderPasswordBox), new FrameworkPropertyMetadata(true));
            IsTabStopProperty.OverrideMetadata(typeof(PlaceholderPasswordBox), new FrameworkPropertyMetadata(false));
        }

        /// <summary>
        /// The password box that holds the password
        /// </summary>
        public PasswordBox PasswordBox { get; }

        /// <summary>
        /// The text shown while the password is empty
        /// </summary>
        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }
        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.Register(nameof(Placeholder), typeof(string), typeof(PlaceholderPasswordBox), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Gets or sets whether the input is valid. Typing resets it to true.
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register(nameof(IsValid), typeof(bool), typeof(PlaceholderPasswordBox), new PropertyMetadata(true));

        /// <summary>
        /// True while the password is empty (the placeholder is shown)
        /// </summary>
        public bool IsEmpty
        {
            get { return (bool)GetValue(IsEmptyProperty); }
            private set { SetValue(IsEmptyPropertyKey, value); }
        }
        private static readonly DependencyPropertyKey IsEmptyPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(IsEmpty), typeof(bool), typeof(PlaceholderPasswordBox), new PropertyMetadata(true));
        public static readonly DependencyProperty IsEmptyProperty = IsEmptyPropertyKey.DependencyProperty;

        public PlaceholderPasswordBox()
        {
            this.PasswordBox = new PasswordBox();
            this.PasswordBox.PasswordChanged += (s, e) =>
            {
                this.IsEmpty = this.PasswordBox.SecurePassword.Length == 0;
                SetCurrentValue(IsValidProperty, true);
            };
        }

        /// <inheritdoc />
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
                Keyboard.Focus(this.PasswordBox);
        }
    }

    /// <summary>
    /// The data grid in the look of the application
    /// </summary>
    public class DTDataGrid : DataGrid
    {
        static DTDataGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DTDataGrid), new FrameworkPropertyMetadata(typeof(DTDataGrid)));
        }
    }

    /// <summary>
    /// The list view in the look of the application
    /// </summary>
    public class DTListView : ListView
    {
        static DTListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DTListView), new FrameworkPropertyMetadata(typeof(DTListView)));
        }
    }

    /// <summary>
    /// Holds a vector image stored as XAML: the image element is its content
    /// </summary>
    public class XamlImage : ContentControl
    {
    }

    /// <summary>
    /// Shows the markers of a colour map with several thresholds or gradient stops
    /// </summary>
    public class MultiThresholdColorMapControl : ItemsControl
    {
        /// <summary>
        /// How the markers are shown
        /// </summary>
        public enum Mode
        {
            /// <summary>The markers are listed with their values (threshold maps)</summary>
            Noted,
            /// <summary>The markers are placed along the colour range by their values (gradient maps)</summary>
            Positioned,
        }

        static MultiThresholdColorMapControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiThresholdColorMapControl), new FrameworkPropertyMetadata(typeof(MultiThresholdColorMapControl)));
        }

        /// <summary>
        /// How the markers are shown
        /// </summary>
        public Mode MarkerMode
        {
            get { return (Mode)GetValue(MarkerModeProperty); }
            set { SetValue(MarkerModeProperty, value); }
        }
        public static readonly DependencyProperty MarkerModeProperty =
            DependencyProperty.Register(nameof(MarkerMode), typeof(Mode), typeof(MultiThresholdColorMapControl), new PropertyMetadata(Mode.Noted));
    }
}
