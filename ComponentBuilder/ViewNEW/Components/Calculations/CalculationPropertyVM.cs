/*
 * Wraps a Calculation for a property editor. Name and Expression pass straight through to the
 * calculation, and the calculation's PropertyChanged events are forwarded under this VM's property
 * names. The input and return parameters are exposed as live-sorted views over lists of child VMs.
 * The constructor builds these lists from the current parameters, and two CollectionChanged
 * handlers keep them in step afterwards. Commands add a return parameter and open a help window or
 * a vector calculation window, each of which is static and shared by all instances. Dispose
 * unsubscribes every handler and disposes the child VMs.
 */
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using SIMULTAN.Util;
using ParameterStructure.Users;

namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    /// <summary>
    /// Represents a <see cref="ParameterStructure.Parameter.Calculation"/>
    /// </summary>
    public class CalculationPropertyVM : ViewModelBase
    {
        /// <summary>
        /// Static, so all instances share one help window; it is non-null while the window is open
        /// and is reset to null by HelpWindow_Closed.
        /// </summary>
        private static CalculationHelpWindow helpWindow = null;

        private ParameterStructure.Parameter.Calculation calculation;
        private ParameterStructure.Users.UsersManager usersManager;
        private ComponentListVM componentListVM;
        private IServicesProvider serviceProvider;

        private ObservableCollection<InputParameterPropertyVM> inputParameters;
        private ObservableCollection<ReturnParameterPropertyVM> returnParameters;

        /// <summary>
        /// Maps Calculation property names to the VM property names that
        /// Calculation_PropertyChanged raises, so a change to the calculation's Name raises Name
        /// here. Properties that are not listed are not forwarded.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(ParameterStructure.Parameter.Calculation.Name), new List<string>() { nameof(Name) } },
            { nameof(ParameterStructure.Parameter.Calculation.Expression), new List<string>() { nameof(Expression) } },
        };

        /// <summary>
        /// Gets or sets the name of the calculation
        /// </summary>
        [DisplayName("CM_PROP_CALCULATION_NAME")]
        [LogicalSortKey("A", "A")]
        [Category("CM_PROP_CALC_CATEGORY_GENERAL")]
        public string Name
        {
            // The VM keeps no copy of the value, so change notification depends on
            // Calculation_PropertyChanged forwarding the calculation's own event.
            get { return calculation.Name; }
            set{ calculation.Name = value; }
        }

        /// <summary>
        /// Gets or sets the expression of the calculation
        /// </summary>
        [DisplayName("CM_PROP_CALCULATION_EXPRESSION")]
        [LogicalSortKey("B", "A")]
        [Category("CM_PROP_CALC_CATEGORY_GENERAL")]
        [EditorTemplate("EditorTemplate_Expression", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        public string Expression
        {
            get { return calculation.Expression; }
            set { calculation.Expression = value; }
        }

        /// <summary>
        /// Gets or sets the input parameters of the calculation
        /// </summary>
        [DisplayName("CM_PROP_CALCULATION_INPUTPARAM")]
        [LogicalSortKey("D", "A")]
        [Category("CM_PROP_CALC_CATEGORY_GENERAL")]
        [IsExpanded(true, noCategoryIsExpanded: true)]
        [EditorTemplate("EditorTemplate_InputParameter", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        public ICollectionView InputParameters { get; private set; }

        /// <summary>
        /// Gets or sets the return parameters of the calculation
        /// </summary>
        [DisplayName("CM_PROP_CALCULATION_RETURNPARAM")]
        [LogicalSortKey("C", "A")]
        [Category("CM_PROP_CALC_CATEGORY_GENERAL")]
        [IsExpanded(true, noCategoryIsExpanded: true)]
        [EditorTemplate("EditorTemplate_ReturnParameter", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        public ICollectionView ReturnParameters { get; private set; }

        /// <summary>
        /// Gets the command that adds a return parameter
        /// </summary>
        [Browsable(false)]
        public ICommand AddReturnParameterCommand { get; private set; }

        /// <summary>
        /// Gets the command that opens the help window
        /// </summary>
        [Browsable(false)]
        public ICommand OpenHelpCommand { get; private set; }

        /// <summary>
        /// Gets the command that opens the vector calculation window
        /// </summary>
        [Browsable(false)]
        public LCommand OpenVectorCalculationCommand { get; private set; }


        /// <summary>
        /// Static like helpWindow, so at most one vector calculation window is tracked across all
        /// instances; OnOpenVectorCalculationCommand either focuses it or replaces it.
        /// </summary>
        private static VectorCalcWindow vectorCalcWindow = null;

        //Debug
        /// <summary>
        /// Debug - The Id
        /// </summary>
        [Category("CM_PROP_DEBUGCATEGORY")]
        [DisplayName("CM_PROP_ID")]
        [LogicalSortKey("A", "Z")]
        [IsExpanded(false, noCategoryIsExpanded: true)]
        [DebugInfo]
        public int Id
        {
            get { return (int)calculation.ID; }
        }


        /// <summary>
        /// Creates a new <see cref="CalculationPropertyVM"/>
        /// </summary>
        /// <param name="calculation">The <see cref="ParameterStructure.Parameter.Calculation"/> that this VM wraps</param>
        /// <param name="usersManager">The usersManager</param>
        public CalculationPropertyVM(ParameterStructure.Parameter.Calculation calculation, ComponentListVM componentListVM, ParameterStructure.Users.UsersManager usersManager, IServicesProvider serviceProvider)
        {
            this.usersManager = usersManager;
            this.calculation = calculation;
            this.componentListVM = componentListVM;
            this.serviceProvider = serviceProvider;

            // Subscribed before the child lists are built, because propertyTranslation only covers
            // Name and Expression and does not touch the lists.
            this.calculation.PropertyChanged += Calculation_PropertyChanged;

            // Input VMs are identified only by the parameter key; the VM gets the whole
            // calculation so that it can look up its parameter by that key.
            this.inputParameters = new ObservableCollection<InputParameterPropertyVM>(
                this.calculation.InputParams.Select(x => new InputParameterPropertyVM(calculation, x.Key, componentListVM, usersManager)));
            this.InputParameters = System.Windows.Data.CollectionViewSource.GetDefaultView(this.inputParameters);
            // The sort description alone only orders the view when it is refreshed. Live sorting
            // on the same property also re-sorts the view when a VM's ParameterName changes, and
            // the cast works because the default view of an ObservableCollection is a
            // ListCollectionView.
            this.InputParameters.SortDescriptions.Add(new SortDescription(nameof(InputParameterPropertyVM.ParameterName), ListSortDirection.Ascending));
            ((ListCollectionView)this.InputParameters).LiveSortingProperties.Add(nameof(InputParameterPropertyVM.ParameterName));
            ((ListCollectionView)this.InputParameters).IsLiveSorting = true;

            // Each return VM receives its enumeration position as Index, so the second entry gets
            // 1. The Add, Remove and Reset handlers keep these indices consecutive from 0.
            this.returnParameters = new ObservableCollection<ReturnParameterPropertyVM>(
                this.calculation.ReturnParams.Select((x, xi) => new ReturnParameterPropertyVM(calculation, x.Key, xi, componentListVM, usersManager)));
            this.ReturnParameters = System.Windows.Data.CollectionViewSource.GetDefaultView(this.returnParameters);
            // Sorted by display name, so the order in the view can differ from the Index order.
            this.ReturnParameters.SortDescriptions.Add(new SortDescription(nameof(ReturnParameterPropertyVM.ParameterDisplayName), ListSortDirection.Ascending));
            ((ListCollectionView)this.ReturnParameters).LiveSortingProperties.Add(nameof(ReturnParameterPropertyVM.ParameterDisplayName));
            ((ListCollectionView)this.ReturnParameters).IsLiveSorting = true;

            // From here on, the two handlers mirror every change to the calculation's parameter
            // collections into the child VM lists.
            this.calculation.InputParams.CollectionChanged += InputParams_CollectionChanged;
            this.calculation.ReturnParams.CollectionChanged += ReturnParams_CollectionChanged;

            // Adding a return parameter depends on write access, and the vector command's
            // availability is re-queried at the end of both collection handlers.
            this.AddReturnParameterCommand = new LCommand(x => OnAddReturnParameterCommand(), x => OnAddReturnParameterCommand_CanExecute());
            this.OpenHelpCommand = new LCommand(x => OnOpenHelpCommand());
            this.OpenVectorCalculationCommand = new LCommand(x => OnOpenVectorCalculationCommand(), x => OnOpenVectorCalculationCommand_CanExecute());
        }

        private void ReturnParams_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    // New entries are counted as appended at the end, so the first new index is
                    // the count after the add minus the number added: three parameters after
                    // adding one gives index 2.
                    int returnParamIndex = this.calculation.ReturnParams.Count - e.NewItems.Count;
                    foreach (KeyValuePair<string, ParameterStructure.Parameter.Parameter> newParameterKVP in e.NewItems)
                    {
                        this.returnParameters.Add(new ReturnParameterPropertyVM(calculation, newParameterKVP.Key, returnParamIndex, componentListVM, usersManager));
                        returnParamIndex++;
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:

                    foreach (object oldObject in e.OldItems)
                    {
                        KeyValuePair<string, ParameterStructure.Parameter.Parameter> kvp = (KeyValuePair<string, ParameterStructure.Parameter.Parameter>)oldObject;
                        // The removed VM's Index is read in the loop that follows and everything
                        // above it moves down by one, so indices 0, 1, 2 become 0, 1 after
                        // removing 1. The VM is disposed only after that loop has run.
                        this.returnParameters.RemoveFirst(x => x.ParameterName == kvp.Key, out ReturnParameterPropertyVM vm);

                        //Update all the indices
                        foreach (ReturnParameterPropertyVM otherVM in this.returnParameters)
                            if (otherVM.Index >= vm.Index) otherVM.Index--;

                        vm.Dispose();
                    }

                    break;

                case NotifyCollectionChangedAction.Replace:

                    // Only the first old and first new item are used. The VM that matches the old
                    // key keeps its name and Index and just gets the new target parameter. If no
                    // VM has that key, nothing changes.
                    KeyValuePair<string, ParameterStructure.Parameter.Parameter> old = (KeyValuePair<string, ParameterStructure.Parameter.Parameter>)e.OldItems[0];
                    ReturnParameterPropertyVM changedVm = this.returnParameters.FirstOrDefault(x => x.ParameterName == old.Key);
                    if (changedVm != null)
                    {
                        KeyValuePair<string, ParameterStructure.Parameter.Parameter> newKvp = (KeyValuePair<string, ParameterStructure.Parameter.Parameter>)e.NewItems[0];
                        changedVm.TargetParameter = newKvp.Value;
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:

                    // Every old VM is disposed and the list is rebuilt with indices 0, 1, 2… in
                    // the calculation's enumeration order, as the constructor does.
                    int index = 0;
                    this.returnParameters.ForEach(x => x.Dispose());
                    this.returnParameters.Clear();
                    foreach (var kvp in this.calculation.ReturnParams)
                    {
                        this.returnParameters.Add(new ReturnParameterPropertyVM(calculation, kvp.Key, index, componentListVM, usersManager));
                        index++;
                    }

                    break;

                // Move, and any other action not handled above, throws instead of leaving the list
                // out of sync.
                default: throw new NotImplementedException("This type of modification is not supported by the UI");
            }

            // Any add, remove or replace can change whether every parameter is set, which the
            // vector command depends on.
            this.OpenVectorCalculationCommand.RaiseExecuteChanged();
        }

        /// <summary>
        /// Mirrors input parameter changes like the return handler but without indices; actions not
        /// handled here, such as Move, leave the list unchanged and do not throw.
        /// </summary>
        private void InputParams_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (KeyValuePair<string, ParameterStructure.Parameter.Parameter> newParameterKVP in e.NewItems)
                    {
                        this.inputParameters.Add(
                            new InputParameterPropertyVM(calculation, newParameterKVP.Key, componentListVM, usersManager));
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object oldObject in e.OldItems)
                    {
                        KeyValuePair<string, ParameterStructure.Parameter.Parameter> kvp = (KeyValuePair<string, ParameterStructure.Parameter.Parameter>)oldObject;
                        // Matches VMs by key and passes Dispose as the second argument for each
                        // matched VM.
                        inputParameters.RemoveWhere(x => x.ParameterName == kvp.Key, x => x.Dispose());
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:

                    KeyValuePair<string, ParameterStructure.Parameter.Parameter> old = (KeyValuePair<string, ParameterStructure.Parameter.Parameter>)e.OldItems[0];
                    InputParameterPropertyVM changedVm = inputParameters.FirstOrDefault(x => x.ParameterName == old.Key);
                    if (changedVm != null)
                    {
                        KeyValuePair<string, ParameterStructure.Parameter.Parameter> newKvp = (KeyValuePair<string, ParameterStructure.Parameter.Parameter>)e.NewItems[0];
                        changedVm.TargetParameter = newKvp.Value;
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:

                    // Reset only disposes and clears the input VMs; no VMs are rebuilt from the
                    // calculation here.
                    this.inputParameters.ForEach(x => x.Dispose());
                    this.inputParameters.Clear();

                    break;
            }

            this.OpenVectorCalculationCommand.RaiseExecuteChanged();
        }

        private void Calculation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Propagate the property change from the Calculation to this view model
            if (propertyTranslation.TryGetValue(e.PropertyName, out List<string> propertyNames))
            {
                // One calculation property may map to several VM names, and each of them is
                // raised.
                foreach (string name in propertyNames)
                    this.NotifyPropertyChanged(name);
            }
        }

        /// <summary>
        /// Disposes this VM
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard keeps a repeated Dispose from unsubscribing and disposing the
            // child VMs twice; the base call still runs each time.
            if (!this.IsDisposed)
            {
                this.calculation.PropertyChanged -= Calculation_PropertyChanged;

                this.calculation.InputParams.CollectionChanged -= InputParams_CollectionChanged;
                this.calculation.ReturnParams.CollectionChanged -= ReturnParams_CollectionChanged;

                this.inputParameters.ForEach(x => x.Dispose());
                this.returnParameters.ForEach(x => x.Dispose());
            }

            base.Dispose(disposing);
        }

        private void OnAddReturnParameterCommand()
        {
            // Picks the first free name of the form "out0" followed by a number, so with out01 and
            // out02 taken it yields out03, and number 10 gives "out010".
            int index = 1;
            string name = $"out0{index}";
            while (this.calculation.ReturnParams.ContainsKey(name))
            {
                index++;
                name = $"out0{index}";
            }

            // Added with a null value, so the parameter is unbound and the vector command stays
            // disabled until it is set. The add raises CollectionChanged, and
            // ReturnParams_CollectionChanged then creates the matching VM.
            this.calculation.ReturnParams.Add(name, null);
        }

        private bool OnAddReturnParameterCommand_CanExecute()
        {
            // Checks write access on the calculation's owning component for the current user.
            return this.calculation.Component.HasAccess(this.usersManager.CurrentUser, ParameterStructure.Component.ComponentAccessType.Write);
        }

        private void OnOpenHelpCommand()
        {
            // A second request focuses the open window instead of opening another one.
            if (CalculationPropertyVM.helpWindow != null)
            {
                CalculationPropertyVM.helpWindow.Focus();
                return;
            }

            CalculationPropertyVM.helpWindow = new CalculationHelpWindow();
            CalculationPropertyVM.helpWindow.Show();
            // The Closed handler clears the shared field, so the next command creates a new
            // window.
            CalculationPropertyVM.helpWindow.Closed += HelpWindow_Closed;
        }

        private void HelpWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribes before clearing the field, so the handler is not left attached to a
            // closed window.
            CalculationPropertyVM.helpWindow.Closed -= HelpWindow_Closed;
            CalculationPropertyVM.helpWindow = null;
        }

        private bool OnOpenVectorCalculationCommand_CanExecute()
        {
            //Allow this, if all input and return parameters are set
            //And if the input parameters include a multifield parameter

            if (calculation.InputParams.All(x => x.Value != null))
            {
                if (this.calculation.InputParams.Any(x => x.Value != null && x.Value.MultiValuePointer != null))
                    return this.calculation.ReturnParams.All(x => x.Value != null);
            }

            return false;
        }

        private void OnOpenVectorCalculationCommand()
        {
            // When a window is open for the same component it is only focused. When it is open for
            // another component, closing it raises Closed, which sets the field to null so that
            // the next block opens a new window.
            if (vectorCalcWindow != null)
            {
                if (vectorCalcWindow.BoundComponent == this.calculation.Component)
                {
                    vectorCalcWindow.Focus();
                }
                else vectorCalcWindow.Close();
            }

            if (vectorCalcWindow == null)
            {
                // Opens nothing, without any message, unless a Window service is available whose
                // DataContext is a MainWindowVM, because the value manager comes from that VM's
                // project data.
                Window parent = this.serviceProvider.GetService<Window>();
                if (parent != null)
                {
                    MainWindowContent.MainWindowVM mainWindowVM = parent.DataContext as MainWindowContent.MainWindowVM;
                    if (mainWindowVM != null)
                    {
                        vectorCalcWindow = new VectorCalcWindow();
                        vectorCalcWindow.BoundComponent = this.calculation.Component;
                        vectorCalcWindow.MVFactory = mainWindowVM.ProjectData.ValueManager;
                        vectorCalcWindow.Closed += VectorCalcWindow_Closed;
                        vectorCalcWindow.Owner = parent;

                        // ShowDialog blocks until the window closes, and by then
                        // VectorCalcWindow_Closed has already reset the shared field.
                        vectorCalcWindow.ShowDialog();
                    }
                }
            }
        }
        private void VectorCalcWindow_Closed(object sender, EventArgs e)
        {
            // Clears the static reference so that the next command builds a new window for
            // whichever component is current.
            vectorCalcWindow.Closed -= VectorCalcWindow_Closed;
            vectorCalcWindow = null;
        }
    }
}
