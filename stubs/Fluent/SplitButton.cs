// Stand-in for the outside ribbon library Fluent: a ribbon button with a command part and a drop-down part.
using System.Windows;
using System.Windows.Input;

namespace Fluent
{
    /// <summary>
    /// Drop-down button split in two: the main part (a button bound to <see cref="Command"/>) runs the command and
    /// raises <see cref="Click"/>, the arrow part opens the drop-down.
    /// </summary>
    public class SplitButton : DropDownButton
    {
        static SplitButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(typeof(SplitButton)));
        }

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(SplitButton),
            new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(SplitButton),
            new FrameworkPropertyMetadata(null));
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitButton));

        /// <summary>Command run by the main part</summary>
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        /// <summary>Parameter of <see cref="Command"/></summary>
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }
        /// <summary>Raised when the main part is clicked</summary>
        public event RoutedEventHandler Click { add { AddHandler(ClickEvent, value); } remove { RemoveHandler(ClickEvent, value); } }

        private System.Windows.Controls.Button mainButton;

        /// <summary>
        /// Connects the main part of the template (PART_Button).
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (this.mainButton != null)
                this.mainButton.Click -= MainButton_Click;
            base.OnApplyTemplate();
            this.mainButton = this.GetTemplateChild("PART_Button") as System.Windows.Controls.Button;
            if (this.mainButton != null)
                this.mainButton.Click += MainButton_Click;
        }

        private void MainButton_Click(object sender, RoutedEventArgs e)
        {
            // The inner button runs the command itself
            e.Handled = true;
            this.RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}
