using SIMULTAN.UI.Controls.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ResourceDirectoriesDialog
{
    /// <summary>
    /// Interaction logic for ResourceDirectoriesDialog.xaml
    /// </summary>
    public partial class ResourceDirectoriesDialog : DTOkCancelDialog
    {
        /// <summary>
        /// Creates a new instance of <see cref="ResourceDirectoriesDialog"/>
        /// </summary>
        /// <param name="vm">The window view model</param>
        public ResourceDirectoriesDialog(ResourceDirectoriesDialogVM vm)
        {
            // The DataContext is set before InitializeComponent so that bindings resolve against
            // the view model while the XAML is built.
            this.DataContext = vm;
            // Subscribing before Attach ensures a focus request raised by later changes is never
            // missed.
            vm.RequestFocus += Vm_RequestFocus;
            // Attach hooks the view model to the asset manager's path list; it is undone in
            // OnClosed.
            vm.Attach();

            this.InitializeComponent();
        }

        private void Vm_RequestFocus(object sender, EventArgs e)
        {
            // Focus alone may not move keyboard focus inside a dialog, so keyboard focus is set
            // explicitly as well.
            this.PART_DirectoryList.Focus();
            Keyboard.Focus(this.PART_DirectoryList);
        }

        /// <summary>
        /// The view model is detached after closing so the asset manager no longer holds it through
        /// its event handlers.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ((ResourceDirectoriesDialogVM)this.DataContext).Detach();
        }

        /// <summary>
        /// Executes the <see cref="ResourceDirectoriesDialogVM.SelectionChanged()"/> method on the view model
        /// </summary>
        /// <param name="sender">The list view for which the selection changed</param>
        /// <param name="e">The event arguments</param>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((ResourceDirectoriesDialogVM)this.DataContext).SelectionChanged();
        }
    }
}
