using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.FastTreeView;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components
{
    /// <summary>
    /// The tree of a <see cref="ComponentListVM"/> (its data context): the slots with their components, and below each
    /// component its sub-components, references, parameters, calculations and assets
    /// </summary>
    public partial class ComponentListTreeWidget : FastTreeView
    {
        /// <summary>
        /// Creates a new tree
        /// </summary>
        public ComponentListTreeWidget()
        {
            InitializeComponent();
        }

        private void NameBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The name box is shown while the item is renamed (StartEditCommand or a new item); it takes the keyboard at once.
            if ((bool)e.NewValue && sender is TextBox box)
            {
                box.Focus();
                box.SelectAll();
            }
        }

        private void NameBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                NameBox_LostKeyboardFocus(sender, e);
        }

        private void NameBox_LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // Enter or leaving the name box writes the new name to the item and ends the renaming.
            var box = (TextBox)sender;
            // The item is taken first: the new name may re-sort the tree and take the box off its item.
            if (box.DataContext is BaseTreeViewItemVM item)
            {
                box.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                item.IsEditing = false;
            }
        }
    }
}
