using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.Components.Errors;
using ComponentBuilder.ViewNEW.Components.Parameters;
using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Parameter;
using ParameterStructure.Referencing;
using ParameterStructure.Users;
using ParameterStructure.Values;
using SIMULTAN.UI;
using SIMULTAN.Util;
using SIMULTAN.UI.Controls;
using ParameterStructure.Component;
using CommandBinding = System.Windows.Input.CommandBinding;
using ExecutedRoutedEventArgs = System.Windows.Input.ExecutedRoutedEventArgs;

namespace ComponentBuilder.ViewNEW.Parameters
{
    /// <summary>
    /// ViewModel for a single parameter display in a parameter list
    /// </summary>
    public class ParameterListParameterVM : BaseParameterListVM
    {
        /// <summary>
        /// Maps a changed property of the wrapped parameter to the VM properties that depend on it.
        /// For example, a ValueCurrent change refreshes both Value and ValueTooltip.
        /// </summary>
        static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(ParameterStructure.Parameter.Parameter.Name), new List<string>() { nameof(Name) } },
            { nameof(ParameterStructure.Parameter.Parameter.Category), new List<string>() { nameof(Category) } },
            { nameof(ParameterStructure.Parameter.Parameter.ValueCurrent), new List<string>() { nameof(Value), nameof(ValueTooltip) } },
            { nameof(ParameterStructure.Parameter.Parameter.TextValue), new List<string>() { nameof(Description), nameof(DescriptionFirstLine) } },
            { nameof(ParameterStructure.Parameter.Parameter.Unit), new List<string>() { nameof(Unit) } },
            { nameof(ParameterStructure.Parameter.Parameter.Propagation), new List<string>(){ nameof(Propagation) } },
            { nameof(ParameterStructure.Parameter.Parameter.MultiValuePointer), new List<string>() { nameof(MultiValueSource) } },
            { nameof(ParameterStructure.Parameter.Parameter.AllowedOperations), new List<string>() { nameof(IsValueEditable), nameof(IsNameEditable) } },
        };

        private MainWindowVM mainWindowVM;

        /// <summary>
        /// Gets the parameter that is displayed
        /// </summary>
        public ParameterStructure.Parameter.Parameter Parameter { get; private set; }

        /// <summary>
        /// Gets/sets the user defined parameter name
        /// </summary>
        public string Name
        {
            get { return Parameter.Name; }
            set
            {
                Parameter.Name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Gets the category of the parameter
        /// </summary>
        public Category Category
        {
            get { return Parameter.Category; }
        }

        /// <summary>
        /// Gets the propagation of the parameter
        /// </summary>
        public InfoFlow Propagation
        {
            get
            {
                return Parameter.Propagation;
            }
        }

        /// <summary>
        /// Gets the tooltip text for the value of the parameter
        /// </summary>
        public string ValueTooltip
        {
            get
            {
                // Uses the invariant culture, so the numbers always use '.' as the decimal
                // separator whatever the UI language is.
                return string.Format(CultureInfo.InvariantCulture, SIMULTAN.Lang.CM_PARAMETER_TOOLTIP_FORMAT, Parameter.ValueCurrent, Parameter.ValueMin, Parameter.ValueMax, Parameter.Unit);
            }
        }

        /// <summary>
        /// Returns the current value of the parameter
        /// </summary>
        public double Value
        {
            get { return Parameter.ValueCurrent; }
            set { Parameter.ValueCurrent = value; }
        }

        /// <summary>
        /// Gets the parameter's multi value source
        /// </summary>
        public MultiValue MultiValueSource
        {
            get { return Parameter.MultiValuePointer?.ValueField; }
        }

        /// <summary>
        /// Is the value of the parameter editable?
        /// </summary>
        public bool IsValueEditable
        {
            get { return true; }
        }

        /// <summary>
        /// Is the name of the parameter editable?
        /// </summary>
        public bool IsNameEditable
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the unit of the parameter
        /// </summary>
        public string Unit
        {
            get { return Parameter.Unit; }
        }

        /// <summary>
        /// The description of the parameter
        /// </summary>
        public string Description
        {
            get { return Parameter.TextValue; }
        }

        /// <summary>
        /// Only the first line of the description
        /// </summary>
        public string DescriptionFirstLine
        {
            get
            {
                // The text is split only once, at the first newline, and empty entries are
                // dropped. A description that starts with a newline therefore shows its first
                // non-empty line.
                if (String.IsNullOrEmpty(Parameter.TextValue)) return Parameter.TextValue;
                else return Parameter.TextValue.Split(new string[]{Environment.NewLine}, 2, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;
            }
        }

        #region Error State

        /// <summary>
        /// Gets the current state of the component. This function is used to display warnings and errors
        /// </summary>
        public ListItemErrorState State { get; private set; }

        #endregion

        /// <summary>
        /// The <see cref="ParameterFactory"/> that created <see cref="Parameter"/>
        /// </summary>
        public ParameterFactory ParameterFactory { get; private set; }

        /// <summary>
        /// The <see cref="ParameterPropertyVM"/> displaying the <see cref="Parameter"/>
        /// </summary>
        public ParameterPropertyVM ParameterPropertyVM { get; private set; }

        #region Commands
        /// <summary>
        /// Gets a command to duplicate this parameter
        /// </summary>
        public LCommand DuplicateCommand { get; private set; }

        /// <summary>
        /// Gets a command to delete this parameter
        /// </summary>
        public LCommand DeleteCommand { get; private set; }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parameter">The wrapped parameter that is displayed in this VM</param>
        /// <param name="parameterListVM">The parameter list using this VM</param>
        /// <param name="mainWindowVM">The main window VM from the UI</param>
        /// <param name="parameterFactory">The parameter management factory</param>
        /// <param name="usersManager">The user management</param>
        public ParameterListParameterVM(ParameterStructure.Parameter.Parameter parameter, ParameterListVM parameterListVM, MainWindowVM mainWindowVM, ParameterFactory parameterFactory, UsersManager usersManager)
            : base(parameterListVM)
        {
            this.Parameter = parameter;
            this.mainWindowVM = mainWindowVM;
            this.ParameterFactory = parameterFactory;

            // This subscription keeps the VM alive as long as the parameter lives. Dispose removes
            // it.
            Parameter.PropertyChanged += Parameter_PropertyChanged;

            DuplicateCommand = new LCommand(x => { OnDuplicateCommand(); });
            DeleteCommand = new LCommand(x => { OnDeleteCommand(); });

            // The parent is not notified during construction, because the list is still being
            // built.
            this.UpdateErrors(false);
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (propertyTranslation.ContainsKey(e.PropertyName))
            {
                propertyTranslation[e.PropertyName].ForEach(x => NotifyPropertyChanged(x));
            }

            // A change in validity rebuilds the error list and the error state.
            if (e.PropertyName == nameof(ParameterStructure.Parameter.Parameter.State))
                UpdateErrors(true);
        }

        /// <inheritdoc />
        public override void UpdateErrors()
        {
            UpdateErrors(true);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                Parameter.PropertyChanged -= Parameter_PropertyChanged;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates the error state and the error list 
        /// </summary>
        private void UpdateErrors(bool notifyParent)
        {
            // The checks are exclusive and ordered by precedence: NaN, then out of range, then
            // duplicate name, then empty structure. At most one entry is added even when several
            // flags are set.
            this.Errors.Clear();

            var hasError = false;
            var hasWarning = false;

            if (Parameter.State.HasFlag(ParameterValidity.VALUE_NAN))
            {
                hasWarning = true;
                Errors.Add(new ParameterListErrorVM(ComponentListItemState.Warning, SIMULTAN.Lang.CM_STATE_PARAM_NAN, this.ParameterListVM));
            }
            else if (Parameter.State.HasFlag(ParameterValidity.VALUE_OUTOFRANGE))
            {
                hasError = true;
                Errors.Add(new ParameterListErrorVM(ComponentListItemState.Error, string.Format(SIMULTAN.Lang.CM_STATE_PARAM_OUTOFRANGE, 
                    Parameter.ValueCurrent, Parameter.ValueMin, Parameter.ValueMax), this.ParameterListVM));
            }
            else if (Parameter.State.HasFlag(ParameterValidity.NAME_DUPLICATE))
            {
                // Looks for the first referenced component that contains a parameter with the same
                // name. Null references are skipped.
                ComponentReference referencingComponent = Parameter.Component.ReferencedComponents.FirstOrDefault(x =>
                {
                    var reference = x.Reference;
                    if (reference == null) return false;
                    else
                    {
                        return reference.ContainedParameters.Any(p => p.Value.Name == this.Parameter.Name);
                    }
                });

                // A duplicate name with no matching referenced parameter yields no entry and
                // leaves the state at None.
                if (referencingComponent != null)
                {
                    hasWarning = true;
                    Errors.Add(new ParameterListErrorVM(ComponentListItemState.Warning, String.Format(SIMULTAN.Lang.CM_STATE_PARAM_HIDESREFERENCE, referencingComponent.Reference.Name), this.ParameterListVM));
                }
            }
            else if (Parameter.State.HasFlag(ParameterValidity.PARAM_STRUCT_EMPTY))
            {
                // This sets the error state without adding any entry to the error list.
                hasError = true;
            }

            if (hasError) ErrorState = ListItemErrorState.Error;
            else if (hasWarning) ErrorState = ListItemErrorState.Warning;
            else ErrorState = ListItemErrorState.None;
        }

        /// <inheritdoc/>
        public override List<BaseParameterListVM> GetSelectedItems(List<BaseParameterListVM> resultList)
        {
            if (IsSelected) resultList.Add(this);
            return resultList;
        }

        #region Commands

        /// <summary>
        /// Acts on every selected parameter in the list, not only on this item.
        /// </summary>
        private void OnDuplicateCommand()
        {
            // A snapshot is copied first, because duplicating can change the selection while it is
            // being enumerated.
            var selParameters = this.ParameterListVM.SelectedParameters.ToList();
            foreach (var param in selParameters)
            {
                param.Duplicate();
            }
        }

        /// <summary>
        /// Duplicates the parameter managed by this VM
        /// </summary>
        public void Duplicate()
        {
            ParameterFactory.CopyRecord(Parameter);
        }

        /// <summary>
        /// Removes all selected parameters from their parameter manager
        /// </summary>
        private void OnDeleteCommand()
        {
            // A snapshot is copied first, because removing records changes SelectedParameters
            // during the loop.
            var selParameters = this.ParameterListVM.SelectedParameters.ToList();
            foreach (var param in selParameters)
            {
                param.Remove();
            }
        }

        /// <summary>
        /// Removes the parameter managed by this VM from its parameter manager
        /// </summary>
        public void Remove()
        {
            // The record is deleted by its ID in the factory. This VM is not disposed here.
            ParameterFactory.DeleteRecord(Parameter.ID);
        }
        #endregion
    }
}
