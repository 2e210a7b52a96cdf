/*
 * Code-behind for a save dialog that takes its view model as DataContext and gives that view model
 * a reference back to the window. It forwards selection changes from the resource list to the view
 * model. When the dialog is confirmed, it asks the view model to validate the file name before the
 * window may close, and it keeps keyboard focus in the name box.
 */
using SIMULTAN.UI.Controls.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.Dialogs
{
    /// <summary>
    /// Interaction logic for SaveResourceDialog.xaml
    /// </summary>
    public partial class SaveResourceDialog : DTOkCancelDialog
    {
        private SaveResourceDialogVM VM { get { return (SaveResourceDialogVM)DataContext; } }

        public SaveResourceDialog(SaveResourceDialogVM vm)
        {
            DataContext = vm;
            InitializeComponent();
            // The view model gets a reference to this window, so it can act on the dialog it
            // belongs to.
            vm.DialogWindow = this;
        }

        private void ResourceListWidget_ProjectSelectionChanged(object sender, EventArgs e)
        {
            this.VM.OnFolderSelectionChanged();
        }

        private void ResourceListWidget_ResourceSelectionChanged(object sender, EventArgs e)
        {
            this.VM.OnResourceSelectionChanged();
        }

        private void DTOkCancelDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.WindowDialogResult == true)
            {
                // Only a confirmed close is validated, and an invalid name cancels the close.
                // Focus returns to the name box in every confirmed case, so the user can correct
                // the name straight away.
                e.Cancel = !this.VM.ValidateFilename();

                this.PART_TextBox_Name.Focus();
                Keyboard.Focus(this.PART_TextBox_Name);
            }
        }

        private void DTOkCancelDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.PART_TextBox_Name.Focus();
            Keyboard.Focus(this.PART_TextBox_Name);
        }

        private void ResourceListWidget_ItemDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a list item triggers the dialog's OK action, which leads back into
            // the validation in the Closing handler.
            this.OK();
        }
    }
}
