/*
 * Popup button that shows an item's errors, with a ShowGotoButtons dependency property that
 * defaults to true. A mouse-up on the button makes the item in its DataContext the only selected
 * entry of its component list, then lets the base popup handling run. Clicking a go-to button
 * inside the popup closes it.
 */
using SIMULTAN.UI.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Errors
{
    /// <summary>
    /// Interaction logic for ErrorMenuButton.xaml
    /// </summary>
    public partial class ErrorMenuButton : PopupMenuButton
    {
        public bool ShowGotoButtons
        {
            get => (bool)this.GetValue(ErrorMenuButton.ShowGotoButtonsProperty);
            set => this.SetValue(ErrorMenuButton.ShowGotoButtonsProperty, value);
        }

        /// <summary>
        /// The PropertyMetadata default of true shows the go-to buttons unless a binding or setter
        /// turns them off.
        /// </summary>
        public static readonly DependencyProperty ShowGotoButtonsProperty = DependencyProperty.Register(nameof(ShowGotoButtons), typeof(bool), typeof(ErrorMenuButton), new PropertyMetadata(true));


        public ErrorMenuButton() : base()
        {
            InitializeComponent();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Selection only changes when the DataContext is a BaseComponentListVM; otherwise only
            // the base handling runs.
            if (this.DataContext is BaseComponentListVM data)
            {
                data.ComponentListVM.DeselectAll();
                data.IsSelected = true;
            }

            base.OnMouseUp(e);
        }

        private void GoToButton_Click(object sender, RoutedEventArgs e)
        {
            // This handler only closes the popup.
            this.IsPopupOpen = false;
        }
    }
}
