using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SIMULTAN.UI.Controls.Behaviours
{
    /// <summary>
    /// Renames an item in place with a <see cref="TextBox"/> whose Text is bound with UpdateSourceTrigger=Explicit: the box is
    /// shown while IsEditing is true and takes the keyboard; Enter or leaving the box writes the name and ends the editing.
    /// </summary>
    public static class NameEditBehaviour
    {
        /// <summary>
        /// Returns whether the name is edited
        /// </summary>
        /// <param name="obj">The text box</param>
        public static bool GetIsEditing(DependencyObject obj) => (bool)obj.GetValue(IsEditingProperty);
        /// <summary>
        /// Sets whether the name is edited (binds two way by default)
        /// </summary>
        /// <param name="obj">The text box</param>
        /// <param name="value">True while the name is edited</param>
        public static void SetIsEditing(DependencyObject obj, bool value) => obj.SetValue(IsEditingProperty, value);

        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.RegisterAttached("IsEditing", typeof(bool), typeof(NameEditBehaviour),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsEditingChanged));

        private static void OnIsEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (TextBox)d;
            box.LostKeyboardFocus -= Box_LostKeyboardFocus;
            box.KeyDown -= Box_KeyDown;
            box.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            if ((bool)e.NewValue)
            {
                box.LostKeyboardFocus += Box_LostKeyboardFocus;
                box.KeyDown += Box_KeyDown;
                // Starts from the current name, also after a rejected rename
                box.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                box.Dispatcher.BeginInvoke(new System.Action(() => { box.Focus(); box.SelectAll(); }), DispatcherPriority.Input);
            }
        }

        private static void Box_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Box_LostKeyboardFocus(sender, e);
        }

        private static void Box_LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // The editing ends first: the new name may re-sort a list and take the box off its item
            var box = (TextBox)sender;
            SetIsEditing(box, false);
            var binding = box.GetBindingExpression(TextBox.TextProperty);
            if (binding != null && binding.IsDirty)
                binding.UpdateSource();
        }
    }
}
