/*
 * Shows a modal dialog for choosing a value field and returns the chosen MultiValue. It returns
 * null when the dialog result is not true or when nothing was selected. The dialog view model
 * receives the factory, filter and service provider held by this service. The owner falls back to
 * the window given at construction.
 */
using ComponentBuilder.ViewNEW.MainWindowContent;
using ComponentBuilder.ViewNEW.ValueFields;
using ParameterStructure.Values;
using SIMULTAN.UI.Services;
using System.Windows;

namespace ComponentBuilder.ViewNEW.Services
{
    public class ValueFieldSelectionService : IValueFieldSelectionService
    {
        IServicesProvider serviceProvider;
        MultiValueFactory multiValueFactory;
        Window defaultOwner;

        public ValueFieldSelectionService(IServicesProvider servicesProvider, MultiValueFactory multiValueFactory, Window defaultOwner)
        {
            serviceProvider = servicesProvider;
            this.multiValueFactory = multiValueFactory;
            this.defaultOwner = defaultOwner;
        }

        public MultiValue SelectValueField(IValueFieldFilter filter, Window owner = null)
        {
            var mainViewModel = serviceProvider.GetService<MainWindowVM>();
            var dialog = new SelectValueFieldDialog(new SelectValueFieldDialogVM(multiValueFactory, filter, serviceProvider));
            if (owner != null)
                dialog.Owner = owner;
            else
                dialog.Owner = defaultOwner;

            var result = dialog.ShowWindowDialog();
            // The selection is read through the dialog's VM property rather than from the view
            // model reference created above.
            if (result == true)
            {
                if (dialog.VM.SelectedItem != null)
                    return dialog.VM.SelectedItem;
            }

            return null;
        }
    }
}
