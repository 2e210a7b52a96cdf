using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using ParameterStructure.Values;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Controls.TypeEditors;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Parameters
{
    public class ParameterPropertyVM : ViewModelBase
    {
        /// <summary>
        /// The parameter represented by this VM
        /// </summary>
        private Parameter parameter;

        private ComponentBuilder.ViewNEW.MainWindowContent.MainWindowVM mainWindowVM;

        /// <summary>
        /// The parameter represented by this VM
        /// </summary>
        [Browsable(false)]
        public Parameter Parameter { get { return parameter; } }

        /// <summary>
        /// Whether or not this VM can be changed
        /// </summary>
        [Browsable(false)]
        public bool IsReadOnly { get; }

        #region General

        /// <summary>
        /// The name of the parameter
        /// </summary>
        [DisplayName("CM_PROP_PARAMETER_NAME")]
        [Category("CM_PROP_PARAMETER_CATEGORY_GENERAL")]
        [LogicalSortKey("A", "A")]
        [ParameterWritePermission(ParameterOperations.Assign)]
        public String Name
        {
            get { return parameter.Name; }
            set
            {
                string parName = value;
                // Spaces and underscores are removed before the name is stored, so "a_b c" becomes
                // "abc". A null value throws here.
                parName = parName.Replace(" ", "");
                parName = parName.Replace("_", "");

                parameter.Name = parName;
            }
        }

        /// <summary>
        /// The category of the parameter
        /// </summary>
        [DisplayName("CM_PROP_PARAMETER_CATEGORY")]
        [Category("CM_PROP_PARAMETER_CATEGORY_GENERAL")]
        [LogicalSortKey("C", "A")]
        [ParameterWritePermission(ParameterOperations.Assign)]
        public Category Category
        {
            get { return parameter.Category;  }
            set { parameter.Category = value; }
        }
        #endregion

        #region Value

        /// <summary>
        /// The value of the parameter
        /// </summary>
        [DisplayName("CM_PROP_PARAMETER_VALUE")]
        [Category("CM_PROP_PARAMETER_CATEGORY_VALUE")]
        [LogicalSortKey("A", "B")]
        [EditorTemplate("ParameterValuePropertyVM_Editor", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        [ParameterWritePermission(ParameterOperations.Modify)]
        public ParameterValuePropertyVM Value { get; private set; }

        /// <summary>
        /// The minimum value of the value field
        /// </summary>
        [DisplayName("CM_PROP_PARAMETER_MINVALUE")]
        [Category("CM_PROP_PARAMETER_CATEGORY_VALUE")]
        [LogicalSortKey("C", "B")]
        [ParameterWritePermission(ParameterOperations.Modify)]
        public double MinValue
        {
            get { return parameter.ValueMin; }
            set { parameter.ValueMin = value; }
        }

        [DisplayName("CM_PROP_PARAMETER_MAXVALUE")]
        [Category("CM_PROP_PARAMETER_CATEGORY_VALUE")]
        [LogicalSortKey("D", "B")]
        [ParameterWritePermission(ParameterOperations.Modify)]
        public double MaxValue
        {
            get { return parameter.ValueMax; }
            set { parameter.ValueMax = value; }
        }

        [DisplayName("CM_PROP_PARAMETER_TEXTVALUE")]
        [Category("CM_PROP_PARAMETER_CATEGORY_VALUE")]
        [LogicalSortKey("E", "B")]
        [ParameterWritePermission(ParameterOperations.Modify)]
        public String TextValue
        {
            get { return parameter.TextValue; }
            set { parameter.TextValue = value; }
        }

        [DisplayName("CM_PROP_PARAMETER_UNIT")]
        [Category("CM_PROP_PARAMETER_CATEGORY_VALUE")]
        [LogicalSortKey("B", "B")]
        [ParameterWritePermission(ParameterOperations.Modify)]
        public String Unit
        {
            get { return parameter.Unit; }
            set { parameter.Unit = value; }
        }
        #endregion

        #region Propergration

        /// <summary>
        /// Maps parameter property names to the names of the properties on this VM, so that change
        /// notifications from the parameter refresh the matching grid rows. Propagation changes are
        /// reported as Source.
        /// </summary>
        private static readonly Dictionary<string, string> propertyTranslation = new Dictionary<string, string>()
        {  { "Name", nameof(Name)},
            { "ValueMin", nameof(MinValue)},
            { "ValueMax", nameof(MaxValue)},
            { "TextValue", nameof(TextValue)},
            { "Category", nameof(Category)},
            { "Unit", nameof(Unit)},
            { "Propagation", nameof(Source)}
        };
        
        /// <summary>
        /// The source (propagation) of the parameter
        /// </summary>
        [DisplayName("CM_PROP_PARAMETER_SOURCE")]
        [Category("CM_PROP_PARAMETER_CATEGORY_GENERAL")]
        [LogicalSortKey("B", "A")]
        public InfoFlowEditValue Source
        {
            // A new wrapper is built on every read, pairing the current propagation with the
            // infoflows that may currently be chosen.
            get { return new InfoFlowEditValue(parameter.Propagation, allowedInfoFlows); }
            set { parameter.Propagation = value.Value; }
        }

        /// <summary>
        /// Allowed InfoFlows for this Parameter in the selection box
        /// This gets restricted when the parameter is used in a calculation;
        /// </summary>
        private List<InfoFlow> allowedInfoFlows;
        #endregion



        #region Calculations

        [DisplayName("CM_PROP_PARAMETER_CALCULATIONS")]
        [Category("CM_PROP_PARAMETER_REFBY")]
        [LogicalSortKey("A", "C")]
        [IsExpanded(true, false)]
        [EditorTemplate("ReferencingCalculations_Editor", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/Components/PropertyEditorTemplates.xaml")]
        public List<ParameterCalculationPropertyVM> ReferencingCalculations { get; private set; }

        #endregion

        // Debug

        /// <summary>
        /// The ID of the associated parameter (only editable through file modification)
        /// </summary>
        [Category("CM_PROP_DEBUGCATEGORY")]
        [DisplayName("CM_PROP_ID")]
        [LogicalSortKey("A", "Z")]
        [IsExpanded(false, true)]
        [DebugInfo]
        public int Id
        {
            get { return (int)parameter.ID; }
        }

        #region Commands

        /// <summary>
        /// Resets the parameter (removes all connections and sets it back to local)
        /// </summary>
        [Browsable(false)]
        public LCommand ResetCommand { get; }
        
        /// <summary>
        /// Disables editor values and shows a (<see cref="ParameterStructure.Values.MultiValue">basic editor</see>) value instead.
        /// </summary>
        [Browsable(false)]
        public LCommand RemoveCommand { get; }

        /// <summary>
        /// Converts the hierarchical paranmeter structure into a flat key/value structure
        /// </summary>
        [Browsable(false)]
        public ICommand CreateParametersCommand { get; }

        /// <summary>
        /// Command to change the value that should be associated
        /// </summary>
        [CommandConverter(typeof(SelectMVConverter))]
        [Browsable(false)]
        public ICommand OpenSelectValueFieldDialogCommand { get; set; }

        /// <summary>
        /// Selects the value field short cut
        /// </summary>
        [Browsable(false)]
        public LCommand JumpToSelectedCommand { get; set; }
        
        #endregion
        
        /// <summary>
        /// Creates a new ParameterPropertyVM
        /// </summary>
        /// <param name="parameter">Parameter represented by this VM</param>
        /// <param name="isReadOnly">Whether or not this VM can be changed</param>
        public ParameterPropertyVM(Parameter parameter, bool isReadOnly, ComponentBuilder.ViewNEW.MainWindowContent.MainWindowVM mainWindowVM, UsersManager usersManager)
        {
            this.mainWindowVM = mainWindowVM;

            this.IsReadOnly = isReadOnly;

            this.parameter = parameter;
            this.parameter.PropertyChanged += Parameter_PropertyChanged;

            this.Value = new ParameterValuePropertyVM(this.parameter, mainWindowVM, usersManager);
            // The list of referencing calculations is read once here, so the allowed infoflows and
            // ReferencingCalculations stay the same until this VM is rebuilt.
            var usedInCalculations = this.parameter.GetReferencingCalculations();
            this.ReferencingCalculations = usedInCalculations.Select(x => new ParameterCalculationPropertyVM(parameter, x, this.mainWindowVM.ComponentListVM)).ToList();

            if (usedInCalculations.Count == 0)
            {
                // Null when no calculation uses the parameter.
                this.allowedInfoFlows = null;
            }
            else
            {
                this.allowedInfoFlows = new List<InfoFlow>();
                // MIXED is always allowed while at least one calculation uses the parameter.
                this.allowedInfoFlows.Add(InfoFlow.MIXED);
                // OUPUT is allowed only if no calculation reads the parameter as an input.
                if (!usedInCalculations.Any(x => x.InputParams.Values.Contains(this.parameter)))
                    this.allowedInfoFlows.Add(InfoFlow.OUPUT);


                // The input-like flows are allowed only if no calculation writes the parameter as
                // its result.
                if (!usedInCalculations.Any(x => x.ReturnParams.Values.Contains(this.parameter)))
                {
                    this.allowedInfoFlows.Add(InfoFlow.INPUT);
                    this.allowedInfoFlows.Add(InfoFlow.CALC_IN);
                    this.allowedInfoFlows.Add(InfoFlow.AUTOMATIC);
                    this.allowedInfoFlows.Add(InfoFlow.REF_IN);
                    this.allowedInfoFlows.Add(InfoFlow.TYPE);
                }
            }

            // Reset, remove and create-parameters all need an existing value pointer, write access
            // for the current user, and the Modify operation on the parameter; create-parameters also a component.
            this.ResetCommand = new LCommand((x) => { this.OnResetCommand(); },
                (x) => { return HasValuePointer() && this.Parameter.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write) 
                        && this.parameter.AllowedOperations.HasFlag(ParameterOperations.Modify); });

            this.RemoveCommand = new LCommand((x) => { this.OnRemoveCommand(); },
                (x) => { return HasValuePointer() && this.Parameter.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write)
                        && this.parameter.AllowedOperations.HasFlag(ParameterOperations.Modify); });

            this.CreateParametersCommand = new LCommand((x) => { this.OnCreateParametersCommand(); },
                (x) => { return HasValuePointer() && this.parameter.Component != null && this.Parameter.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write)
                        && this.parameter.AllowedOperations.HasFlag(ParameterOperations.Modify); });

            // Choosing a value field does not need an existing pointer, but it is blocked while
            // the propagation is REF_IN.
            this.OpenSelectValueFieldDialogCommand = new LCommand((x) => { OnOpenSelectValueFieldDialog(x as MultiValue); },
                (x) =>
                {
                    return this.Parameter.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write) &&
                      this.parameter.AllowedOperations.HasFlag(ParameterOperations.Modify)
                                && this.parameter.Propagation!=InfoFlow.REF_IN;
                });
            this.JumpToSelectedCommand = new LCommand((x) => { OnJumpToSelectedCommand(); }, 
                (x) => { return OnJumpToSelectedCommand_CanExecute(); });
        }


        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (propertyTranslation.ContainsKey(e.PropertyName))
            {
                NotifyPropertyChanged(propertyTranslation[e.PropertyName]);
            }
            // A pointer change affects whether commands can run and what the value editor shows,
            // so those are refreshed here. OpenSelectValueFieldDialogCommand is not refreshed.
            if(e.PropertyName == nameof(Parameter.MultiValuePointer))
            {
                ResetCommand.RaiseExecuteChanged();
                RemoveCommand.RaiseExecuteChanged();
                JumpToSelectedCommand.RaiseExecuteChanged();
                NotifyPropertyChanged(nameof(this.Value));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is detached so that the parameter no longer keeps this VM alive. The
            // check stops a second Dispose call from disposing Value again.
            if (!this.IsDisposed)
            {
                this.parameter.PropertyChanged -= Parameter_PropertyChanged;
                this.Value.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Implementation

        /// <summary>
        /// Checks if there is a value pointer associated with the parameter
        /// </summary>
        /// <returns>true if there is a value pointer</returns>
        private bool HasValuePointer()
        {
            return this.parameter.MultiValuePointer != null;
        }

        /// <summary>
        /// Resets the parameter (removes all connections and sets it back to local)
        /// </summary>
        private void OnResetCommand()
        {
            // Creates a fresh pointer on the same value field, which replaces the current pointer.
            this.parameter.MultiValuePointer = parameter.MultiValuePointer.ValueField.CreateNewPointer();
        }

        /// <summary>
        /// Disables editor values and shows a <see cref="ParameterStructure.Values.MultiValue">basic editor</see> value instead.
        /// </summary>
        private void OnRemoveCommand()
        {
            // Without a pointer the commands that depend on it become disabled, as the pointer
            // change notification handled above shows.
            this.parameter.MultiValuePointer = null;
        }

        /// <summary>
        /// Converts the hierarchical paranmeter structure into a flat key/value structure
        /// </summary>
        private void OnCreateParametersCommand()
        {
            // The current user is taken from the project's users manager, not from the manager
            // passed to the constructor.
            this.parameter.MultiValuePointer.CreateValuePointerParameters(mainWindowVM.ProjectData.UsersManager.CurrentUser);
        }

        /// <summary>
        /// Command to change the value that should be associated
        /// </summary>
        /// <param name="valueField">The field to select or null</param>
        private void OnOpenSelectValueFieldDialog(MultiValue valueField)
        {
            Value.AssignValueField(valueField);
        }

        /// <summary>
        /// Can the parameter value jump command that selects the value field short cut be executed
        /// </summary>
        /// <returns>true if <see cref="OnJumpToSelectedCommand"/> can be invoked</returns>
        private bool OnJumpToSelectedCommand_CanExecute()
        {
            return this.HasValuePointer();
        }

        /// <summary>
        /// Selects the value field short cut
        /// </summary>
        private void OnJumpToSelectedCommand()
        {
            // The check is repeated here because the command can also be invoked directly, without
            // first asking whether it can run.
            if (OnJumpToSelectedCommand_CanExecute())
            {
                // The value field list gets focus before the selection changes, and the other
                // selections are cleared so that only the target value field stays selected.
                mainWindowVM.ValueFieldListVM.IsFocused = true;
                mainWindowVM.ValueFieldListVM.DeselectAll();
                mainWindowVM.ValueFieldListVM.Select(this.Value.ValuePointer.ValueField, false);
            }
        }

        #endregion
    }
}
