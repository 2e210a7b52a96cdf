using System.Windows;
using System.Windows.Input;

namespace SIMULTAN.UI.Controls.Windows
{
    /// <summary>
    /// A dialog with an OK and a Cancel button below its content
    /// </summary>
    public class DTOkCancelDialog : DTBaseDialog
    {
        static DTOkCancelDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DTOkCancelDialog), new FrameworkPropertyMetadata(typeof(DTOkCancelDialog)));
        }

        /// <summary>
        /// Accepts the dialog
        /// </summary>
        public static readonly RoutedCommand OkCommand = new RoutedCommand(nameof(OkCommand), typeof(DTOkCancelDialog));
        /// <summary>
        /// Cancels the dialog
        /// </summary>
        public static readonly RoutedCommand CancelCommand = new RoutedCommand(nameof(CancelCommand), typeof(DTOkCancelDialog));

        public DTOkCancelDialog()
        {
            this.CommandBindings.Add(new CommandBinding(OkCommand, (s, e) => this.OK()));
            this.CommandBindings.Add(new CommandBinding(CancelCommand, (s, e) => this.Cancel()));
        }

        /// <summary>
        /// Accepts the dialog: sets <see cref="DTBaseDialog.WindowDialogResult"/> to true and closes the window
        /// </summary>
        public void OK()
        {
            this.CloseWithResult(true);
        }

        /// <summary>
        /// Cancels the dialog: sets <see cref="DTBaseDialog.WindowDialogResult"/> to false and closes the window
        /// </summary>
        public void Cancel()
        {
            this.CloseWithResult(false);
        }
    }

    /// <summary>
    /// An OK/Cancel dialog for entering data: Enter accepts and Escape cancels the dialog
    /// </summary>
    public class DTInputDialog : DTOkCancelDialog
    {
        static DTInputDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DTInputDialog), new FrameworkPropertyMetadata(typeof(DTInputDialog)));
        }

        public DTInputDialog()
        {
            this.InputBindings.Add(new KeyBinding(OkCommand, Key.Enter, ModifierKeys.None));
            this.InputBindings.Add(new KeyBinding(CancelCommand, Key.Escape, ModifierKeys.None));
        }
    }

    /// <summary>
    /// An OK/Cancel dialog with a check box next to the buttons (e.g. "Do not show again")
    /// </summary>
    public class DTCheckBoxedOkCancelDialog : DTOkCancelDialog
    {
        static DTCheckBoxedOkCancelDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DTCheckBoxedOkCancelDialog), new FrameworkPropertyMetadata(typeof(DTCheckBoxedOkCancelDialog)));
        }

        /// <summary>
        /// Gets or sets whether the check box is ticked
        /// </summary>
        public bool IsCheckBoxTicked
        {
            get { return (bool)GetValue(IsCheckBoxTickedProperty); }
            set { SetValue(IsCheckBoxTickedProperty, value); }
        }
        public static readonly DependencyProperty IsCheckBoxTickedProperty =
            DependencyProperty.Register(nameof(IsCheckBoxTicked), typeof(bool), typeof(DTCheckBoxedOkCancelDialog),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
    }
}
