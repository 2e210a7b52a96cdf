/*
 * Wraps one calculator mapping for the mapping list. It forwards selected property changes of the
 * mapping to bindings and offers commands to remove the mapping or edit it in EditMappingWindow.
 * Both commands go through the parent list's component and then refresh that component's errors in
 * the component list. Dispose detaches the PropertyChanged handler from the mapping.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Mapping;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Utils;
using SIMULTAN.Util;

namespace ComponentBuilder.ViewNEW.Components.Mappings
{
    public class CalculatorMappingVM : ServiceProviderVM
    {
        /// <summary>
        /// Maps a property name raised by the mapping to the VM property names that must be
        /// re-raised; only the mapping's Name is forwarded, as this VM's Name.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>
        {
            {
                nameof(CalculatorMapping.Name), new List<string>
                {
                    nameof(Name)
                }
            }
        };

        public CalculatorMapping Mapping { get; }
        public CalculatorMappingListVM ParentVM { get; }

        public ICommand RemoveCommand { get; }
        public ICommand EditCommand { get; }

        public string Name { get { return Mapping.Name; } }



        public CalculatorMappingVM(CalculatorMapping mapping, CalculatorMappingListVM parentVM, IServicesProvider serviceProvider)
            : base(serviceProvider)
        {
            this.ParentVM = parentVM;
            this.Mapping = mapping;
            Mapping.PropertyChanged += Mapping_PropertyChanged;

            RemoveCommand = new LCommand(x => OnRemoveCommand());
            EditCommand = new LCommand(x => OnEditCommand());
        }

        private void Mapping_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names without an entry are ignored.
            if (propertyTranslation.TryGetValue(e.PropertyName, out var translations))
                translations.ForEach(x => NotifyPropertyChanged(x));
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                this.Mapping.PropertyChanged -= Mapping_PropertyChanged;
            }

            base.Dispose(disposing);
        }

        private void OnRemoveCommand()
        {
            // Removing the mapping from the component also fires the parent list's collection
            // handler, which drops and disposes this VM.
            ComponentMapping.RemoveMapping(ParentVM.Component, Mapping);
            ParentVM.ComponentList.GetVM(ParentVM.Component).NotifyErrorsChanged();
        }
        private void OnEditCommand()
        {
            // The window edits through its own view model, and only CommitChanges applies the
            // result. Any other result leaves the mapping as it was and skips the error refresh.
            var windowVM = new EditMappingWindowVM(Mapping, ParentVM.Component, ParentVM.RootProject, ServiceProvider);
            var windowResult = new EditMappingWindow(windowVM) { Owner = ServiceProvider.GetService<System.Windows.Window>() }.ShowWindowDialog();
            if (windowResult == true)
            {
                //User clicked ok
                //Commit changes
                windowVM.CommitChanges();
                ParentVM.ComponentList.GetVM(ParentVM.Component).NotifyErrorsChanged();
            }
        }
    }
}
