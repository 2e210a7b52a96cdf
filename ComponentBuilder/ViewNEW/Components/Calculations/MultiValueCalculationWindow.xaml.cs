using ComponentBuilder.ViewNEW.Components.Calculations.CalculationElements;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    /// <summary>
    /// Interaction logic for MultiValueCalculationWindow.xaml
    /// </summary>
    public partial class MultiValueCalculationWindow : DTBaseDialog
    {
        private MultiValueCalculationWindowVM VM { get; }

        public MultiValueCalculationWindow(MultiValueCalculationWindowVM vm)
        {
            this.DataContext = vm;
            this.VM = vm;
            // The DataContext and VM are set before InitializeComponent, so bindings created while
            // the XAML loads already find the view model.
            this.InitializeComponent();
        }

        /// <summary>
        /// Called when the mouse enters a calculation element. Highlights all connections and shows
        /// a preview
        /// </summary>
        private void CalculationElement_MouseEnter(object sender, MouseEventArgs e)
        {
            // Only elements bound to a calculation element react. Other senders are ignored, but a
            // sender that is not a FrameworkElement would throw on this cast.
            if (((FrameworkElement)sender).DataContext is BaseCalculationElement element)
            {
                element.IsHighlighted = true;
                this.VM.PreviewElement = element.PreviewVM();
            }
        }

        /// <summary>
        /// Called when the mouse leaves a claculation element. Removes the highlighting and
        /// hides the preview
        /// </summary>
        private void CalculationElement_MouseLeave(object sender, MouseEventArgs e)
        {
            // Show the 'no preview' element
            this.VM.PreviewElement = null;

            if (sender is FrameworkElement el && el.DataContext is BaseCalculationElement cel)
            {
                cel.IsHighlighted = false;
            }
        }

        /// <summary>
        /// Called when the DropDown of the operations combobox is opened. Sets the IsReset property
        /// of the corresponding function to false
        /// </summary>
        /// <param name="sender">The ComboBox</param>
        private void OperationComboBox_DropDownOpened(object sender, EventArgs e)
        {
            if (sender is ComboBox cmb && cmb.DataContext is BinaryFunctionCalculationElement element)
            {
                // Opening the drop-down marks the function as no longer in its reset state, since
                // the user has now started to pick an operation.
                element.IsReset = false;
            }
        }

        private void DTBaseDialog_Closed(object sender, EventArgs e)
        {
            // The view model is told when the window closes; the Closed event is wired in the
            // XAML.
            this.VM.Closed();
        }
    }
}
