using System.Windows;

namespace SIMULTAN.UI.Controls.Windows
{
    /// <summary>
    /// Base class of the dialogs. Unlike <see cref="Window.DialogResult"/>, the <see cref="WindowDialogResult"/>
    /// can be set before the window closes, so handlers of <see cref="Window.Closing"/> can read (and cancel) the
    /// choice of the user.
    /// </summary>
    public class DTBaseDialog : DTWindow
    {
        static DTBaseDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DTBaseDialog), new FrameworkPropertyMetadata(typeof(DTBaseDialog)));
        }

        /// <summary>
        /// The result of the dialog: true when accepted, false when cancelled or closed otherwise
        /// </summary>
        public bool? WindowDialogResult { get; set; } = false;

        public DTBaseDialog()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// Shows the window as a modal dialog
        /// </summary>
        /// <returns>The <see cref="WindowDialogResult"/> after the window has closed</returns>
        public bool? ShowWindowDialog()
        {
            this.WindowDialogResult = false;
            this.ShowDialog();
            return this.WindowDialogResult;
        }

        /// <summary>
        /// Sets <see cref="WindowDialogResult"/> and closes the window. When a handler of <see cref="Window.Closing"/>
        /// cancels the closing, the window stays open with its earlier result.
        /// </summary>
        /// <param name="result">The result of the dialog</param>
        public void CloseWithResult(bool? result)
        {
            var earlier = this.WindowDialogResult;
            this.WindowDialogResult = result;
            this.Close();
            if (this.IsVisible)
                this.WindowDialogResult = earlier;
        }
    }
}
