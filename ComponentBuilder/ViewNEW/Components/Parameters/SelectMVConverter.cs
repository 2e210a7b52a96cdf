/*
 * Command converter for a property-editor group. It merges the group's commands into one command
 * that opens a value-field selection dialog, preselecting the field the group's parameters already
 * share, and then executes each command with the chosen MultiValue.
 */
using ComponentBuilder.ViewNEW.MainWindowContent;
using ComponentBuilder.ViewNEW.ValueFields;
using ParameterStructure.Parameter;
using ParameterStructure.Values;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Parameters
{
    public class SelectMVConverter : ICommandConverter
    {
        public ICommand Convert(PropertyItemsGroup group, IEnumerable<ICommand> commands, IServicesProvider servicesProvider)
        {
            return new LCommand(
                x => this.Execute(servicesProvider, commands, group),
                x => this.IsExecutable(commands, servicesProvider));
        }

        /// <summary>
        /// Enabled only when every merged command accepts a null parameter; with no commands, All
        /// returns true.
        /// </summary>
        private bool IsExecutable(IEnumerable<ICommand> commands, IServicesProvider servicesProvider)
        {
            return commands.All(x => x.CanExecute(null));
        }

        private void Execute(IServicesProvider servicesProvider, IEnumerable<ICommand> commands, PropertyItemsGroup group)
        {
            // Needs MainWindowVM from the service provider for the value manager and the dialog
            // owner.
            var mainWindow = servicesProvider.GetService<MainWindowVM>();

            var multiValueManager = mainWindow.ProjectData.ValueManager;
            var selectValueFieldDialogVM = new SelectValueFieldDialogVM(multiValueManager, servicesProvider);
            // Only items that describe a ParameterPropertyVM are included; any other group items
            // are ignored.
            var parameters = group.Items.Where(x => x is PropertyEditorTypeDescriptor<ParameterPropertyVM>)
                .Select(x => ((PropertyEditorTypeDescriptor<ParameterPropertyVM>)x).Value).Select(x => x.Parameter).ToList();

            // Highlight the selected value field of the first parameter
            if (parameters.Count > 0 && parameters.All(x => x.MultiValuePointer != null && x.MultiValuePointer.ValueField == parameters.First().MultiValuePointer.ValueField))
            {
                var fieldGroup = selectValueFieldDialogVM.Groups.FirstOrDefault(x => x.Type == parameters[0].MultiValuePointer.ValueField.MVType);
                if (fieldGroup != null)
                {
                    var mv = fieldGroup.Fields.FirstOrDefault(x => x.Field == parameters[0].MultiValuePointer.ValueField);
                    if (mv != null)
                    {
                        fieldGroup.IsExpanded = true;
                        mv.IsSelected = true;
                        mv.BringIntoView();
                    }
                }
            }

            var selectDialog = new SelectValueFieldDialog(selectValueFieldDialogVM)
            {
                Owner = mainWindow.Window
            };

            // The dialog result is a nullable bool; only a confirmed dialog with a selected item
            // goes on.
            var result = selectDialog.ShowWindowDialog();
            if (result == true && selectDialog.VM.SelectedItem != null)
            {
                MultiValue mv = selectDialog.VM.SelectedItem;
                var test = commands.Count();
                // Each command checks the chosen MultiValue for itself, and a command that refuses
                // it is skipped while the rest still run.
                commands.ForEach(c => { bool canExec = c.CanExecute(mv); if (canExec) c.Execute(mv); });
            }
        }
    }
}
