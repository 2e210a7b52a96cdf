/*
 * View model that presents one parameter as a row of the component list, exposing its name, value,
 * description and editability to bindings and turning model changes into view notifications.
 * Parameter_PropertyChanged maps each model property change onto the view properties that depend
 * on it, refreshes command states and recomputes errors. The value-pointer commands, drag and
 * drop, and deletion all act on the list's current parameter selection or on the parameter itself,
 * and are gated on editor access for the current user and on the parameter's allowed operations.
 * Error state is rebuilt in OnErrorsChanged from the parameter's validity flags and can be pushed
 * up to the owning component view model. Dispose detaches the handlers that the constructor
 * attached.
 */
using ComponentBuilder.ViewNEW.Components.Calculations;
using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.Components.DeleteDialog;
using ComponentBuilder.ViewNEW.Components.Errors;
using ComponentBuilder.ViewNEW.MainWindowContent;
using ComponentBuilder.ViewNEW.ValueFields;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using ParameterStructure.Values;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Parameters
{
    /// <summary>
    /// A ViewModel representing a <see cref="Parameter"/> inside a <see cref="ComponentListComponentVM"/>
    /// </summary>
    public class ComponentListParameterVM : BaseComponentListVM
    {
        /// <summary>
        /// The component row that owns this parameter row; it is the Parent and the fallback drop
        /// target, and it is told when this row's errors change.
        /// </summary>
        private ComponentListComponentVM componentVM;
        private UsersManager usersManager;
        /// <summary>
        /// Kept separately from Parameter.Component so that Dispose detaches AccessChanged from the
        /// same component the constructor attached it to.
        /// </summary>
        private ParameterStructure.Component.Component parameterComponent;

        #region Properties

        /// <summary>
        /// The <see cref="Parameter"/> represented by this ViewModel
        /// </summary>
        public Parameter Parameter { get; private set; }

        /// <summary>
        /// Maps a model property name to the view model properties whose values come from it. For
        /// example, a change to ValueCurrent raises Value and ValueTooltip, and a change to Name
        /// also raises SortKey so the list can re-sort.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>
        {
            { "Name" , new List<string>{ "Name", "SortKey" } },
            { "Category", new List<string>{ "Category" } },
            { "ValueCurrent", new List<string>{ "Value", "ValueTooltip" } },
            { "TextValue", new List<string>{ "Description", "DescriptionFirstLine" } },
            { "Unit" , new List<string>{ "Unit" } },
            { "Propagation", new List<string>{ "Propagation", "IsValueEditable" } },
            { "MultiValuePointer", new List<string>{ "MultiValueSource", "IsValueEditable" } },
            { "AllowedOperations", new List<string>{ "IsValueEditable", "IsNameEditable" } },
        };

        /// <summary>
        /// The name of the parameter
        /// </summary>
        public string Name
        {
            get { return this.Parameter.Name; }
            set
            {
                // Underscores and spaces are stripped before the name is stored, so "Wall Area_1"
                // becomes "WallArea1".
                string val = value;
                val = val.Replace("_", "");
                val = val.Replace(" ", "");

                this.Parameter.Name = val;
            }
        }

        /// <summary>
        /// The category of the parameter
        /// </summary>
        public Category Category
        {
            get { return this.Parameter.Category; }
        }

        /// <summary>
        /// The <see cref="ParameterStructure.Component.InfoFlow"/> of the parameter
        /// </summary>
        public InfoFlow Propagation
        {
            get { return this.Parameter.Propagation; }
        }

        /// <summary>
        /// The <see cref="Values.MultiValue"/> the value of this parameter depends on.
        /// <para>
        /// <b>Can be null</b>
        /// </para>
        /// </summary>
        public MultiValue MultiValueSource
        {
            get { return this.Parameter.MultiValuePointer?.ValueField; }
        }

        /// <summary>
        /// The Tool tip containing the value, range and unit of the parameter
        /// </summary>
        public string ValueTooltip
        {
            get
            {
                // The format string is applied with the invariant culture, while each number is
                // formatted by NumberUtils.ToDisplayString using the default double format.
                return string.Format(CultureInfo.InvariantCulture, SIMULTAN.Lang.CM_PARAMETER_TOOLTIP_FORMAT,
                    SIMULTAN.Util.NumberUtils.ToDisplayString(this.Parameter.ValueCurrent, SIMULTAN.Lang.UTIL_DEFAULT_DOUBLE_FORMAT),
                    SIMULTAN.Util.NumberUtils.ToDisplayString(this.Parameter.ValueMin, SIMULTAN.Lang.UTIL_DEFAULT_DOUBLE_FORMAT),
                    SIMULTAN.Util.NumberUtils.ToDisplayString(this.Parameter.ValueMax, SIMULTAN.Lang.UTIL_DEFAULT_DOUBLE_FORMAT),
                    this.Parameter.Unit);
            }
        }

        /// <summary>
        /// The current value of the parameter
        /// </summary>
        public double Value
        {
            get { return this.Parameter.ValueCurrent; }
            set { this.Parameter.ValueCurrent = value; }
        }

        /// <summary>
        /// True if the value of the parameter can be edited
        /// </summary>
        public bool IsValueEditable
        {
            get
            {
                // All four conditions must hold. The value cannot be typed in while it is
                // read-only for the current user, driven by a value field, not granted EditValue,
                // or an output.
                return
                    !this.IsReadOnly &&
                    this.Parameter.MultiValuePointer == null && // This value is affected by a ValueField --> can't edit
                    this.Parameter.AllowedOperations.HasFlag(ParameterOperations.EditValue) && // check back with the user
                    this.Parameter.Propagation != InfoFlow.Out; // if the value is an output, we cant set it either
            }
        }

        /// <summary>
        /// True if the name of this parameter can be edited
        /// </summary>
        public bool IsNameEditable
        {
            get { return !this.IsReadOnly && this.Parameter.AllowedOperations.HasFlag(ParameterOperations.EditName); }
        }

        /// <summary>
        /// The unit of the parameter
        /// </summary>
        public string Unit
        {
            get { return this.Parameter.Unit; }
        }

        /// <summary>
        /// The description of the parameter
        /// </summary>
        public string Description
        {
            get { return this.Parameter.TextValue; }
        }

        /// <summary>
        /// The first line of the text value, may be empty if there is no text value
        /// </summary>
        public string DescriptionFirstLine
        {
            get
            {
                // An empty or null description is returned unchanged.
                if (String.IsNullOrEmpty(this.Parameter.TextValue))
                    return this.Parameter.TextValue;
                // Splits at the first line break only, dropping empty pieces, so a description
                // that starts with a line break yields its first non-empty line.
                return this.Parameter.TextValue.Split(new string[] { Environment.NewLine }, 2, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;
            }
        }

        /// <summary>
        /// True if this parameter and its component is readonly
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Evaluated on every read against whoever is the current user;
                // Component_AccessChanged raises the change so that bindings read it again.
                return !this.Parameter.Component.HasAccess(
                    usersManager.CurrentUser,
                    ComponentAccessType.Editor);
            }
        }

        #endregion

        #region Properties for BaseComponentListVM

        /// <inheritdoc/>
        public override BaseComponentListVM Parent { get { return this.componentVM; } }

        /// <inheritdoc/>
        public override string SortKey { get { return this.Name; } }

        /// <inheritdoc/>
        public ICommand DeleteCommand { get { return this.ComponentListVM.DeleteCommand; } }

        #endregion

        #region Commands

        /// <summary>
        /// The <see cref="LCommand"/> enabling editing the name of the parameter
        /// </summary>
        public LCommand StartEditCommand { get; private set; }
        /// <summary>
        /// The <see cref="LCommand"/> resetting the <see cref="ParameterStructure.Values.MultiValuePointer"/> for a given parameter
        /// </summary>
        public LCommand ResetValuePointerCommand { get; private set; }
        /// <summary>
        /// The <see cref="LCommand"/> removing the <see cref="ParameterStructure.Values.MultiValuePointer"/>
        /// </summary>
        public LCommand RemoveValuePointerCommand { get; private set; }
        /// <summary>
        /// The <see cref="LCommand"/> opening a window to select a <see cref="ParameterStructure.Values.MultiValuePointer"/>
        /// </summary>
        public LCommand SelectValuePointerCommand { get; private set; }

        #endregion

        /// <inheritdoc />
        public ComponentListParameterVM(Parameter parameter, ComponentListVM componentListVM,
            ComponentListComponentVM componentVM, UsersManager usersManager, IServicesProvider servicesProvider)
            : base(componentListVM, servicesProvider)
        {
            this.Parameter = parameter;
            // Must be detached in Dispose; the parameter holds a reference to this handler for as
            // long as it stays attached.
            this.Parameter.PropertyChanged += Parameter_PropertyChanged;

            this.parameterComponent = this.Parameter.Component;
            // The parameter may have no component at this point, in which case no access changes
            // are observed.
            if (this.parameterComponent != null)
                this.parameterComponent.AccessChanged += Component_AccessChanged;

            this.componentVM = componentVM;
            this.usersManager = usersManager;

            this.StartEditCommand = new LCommand(x => this.OnStartEditCommand(), x => this.OnStartEditCommand_CanExecute());
            this.ResetValuePointerCommand = new LCommand(x => this.OnResetCommand(), x => this.OnResetCommand_CanExecute());
            this.RemoveValuePointerCommand = new LCommand(x => this.OnRemoveCommand(), x => this.OnRemoveCommand_CanExecute());
            this.SelectValuePointerCommand = new LCommand(x => this.OnSelectValuePointerCommand(), x => this.OnSelectValuePointerCommand_CanExecute());

            // Placed last so that everything the error computation reads, including componentVM,
            // is already assigned.
            this.NotifyErrorsChanged();
        }

        #region Events

        /// <summary>
        /// Access rights feed all three editability properties, so each is re-raised whenever the
        /// component's access changes.
        /// </summary>
        private void Component_AccessChanged(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged(nameof(this.IsReadOnly));
            this.NotifyPropertyChanged(nameof(this.IsNameEditable));
            this.NotifyPropertyChanged(nameof(this.IsValueEditable));
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Model properties missing from propertyTranslation raise no view property change
            // here, though they may still trigger the command and error updates below.
            if (propertyTranslation.ContainsKey(e.PropertyName))
                foreach (string translatedProperty in propertyTranslation[e.PropertyName])
                    this.NotifyPropertyChanged(translatedProperty);

            if (e.PropertyName == "MultiValuePointer")
            {
                // Both commands require every selected parameter to have a pointer, so adding or
                // removing one can change whether they may run.
                this.ResetValuePointerCommand.RaiseExecuteChanged();
                this.RemoveValuePointerCommand.RaiseExecuteChanged();
            }
            if (e.PropertyName == "State")
            {
                this.NotifyErrorsChanged();
            }
            else if (e.PropertyName == "Propagation")
            {
                this.NotifyErrorsChanged();
                // A change in propagation also affects the validity of components that map to this
                // one, so their rows recompute their errors as well.
                this.Parameter.Component.MappedToBy.ForEach(x => this.ComponentListVM.GetVM(x).NotifyErrorsChanged());
            }
        }

        /// <inheritdoc/>
        public override void OnSelectionChanged()
        {
            // The reset and remove commands check every selected parameter, so they are
            // re-evaluated whenever the selection changes.
            this.ResetValuePointerCommand.RaiseExecuteChanged();
            this.RemoveValuePointerCommand.RaiseExecuteChanged();
        }

        #endregion

        #region Drag/Drop

        /// <inheritdoc/>
        public override void GetSelectedChildren(IList<BaseComponentListVM> resultList)
        {
            if (this.IsSelected)
                resultList.Add(this);
        }

        /// <inheritdoc/>
        public override (object, DragDropEffects, string) AcceptsDrop(IDataObject data)
        {
            // The tuple's acceptsDrop flag means "this row handles the data", not "the drop is
            // allowed". Only when it is false is the parent component asked.
            var local = this.AcceptsDropLocal(data);
            if (local.acceptsDrop)
                return (local.sender, local.effect, local.customFormatType);

            return this.componentVM.AcceptsDrop(data);
        }

        private (BaseComponentListVM sender, DragDropEffects effect, string customFormatType, bool acceptsDrop) AcceptsDropLocal(IDataObject data)
        {
            if (!this.ComponentListVM.IsReadOnlyList &&
                data.GetDataPresent(typeof(List<MultiValue>)))
            {
                // Every dropped MultiValue must belong to the open project; a single foreign one
                // makes the whole drop be refused.
                bool hasCorrectProject = ((List<MultiValue>)data.GetData(typeof(List<MultiValue>)))
                                         .All(x => this.ComponentListVM.Project.IsInProject(x)); // Is the MultiValue part of this project

                if ((this.Parameter.Component.HasAccess(usersManager.CurrentUser, ComponentAccessType.Editor)) && hasCorrectProject)
                    return (this, DragDropEffects.Link, null, true);
                return (null, DragDropEffects.None, null, true); // Don't fall back to the parent component
            }
            return (null, DragDropEffects.None, null, false);
        }

        /// <inheritdoc/>
        public override void Drop(IDataObject data, DragDropEffects effect)
        {
            // Repeats the local check so that data which this row would not handle is ignored.
            if (AcceptsDropLocal(data).acceptsDrop)
            {
                if (data.GetDataPresent(typeof(List<MultiValue>)))
                {
                    List<MultiValue> multiValues = (List<MultiValue>)data.GetData(typeof(List<MultiValue>));
                    if (multiValues != null && multiValues.Count > 0)
                    {
                        // Only the first dropped value field is used. Dropping the field the
                        // parameter already points to keeps the existing pointer.
                        if (Parameter.MultiValuePointer == null ||
                            Parameter.MultiValuePointer.ValueField != multiValues.First())
                        {
                            Parameter.MultiValuePointer = multiValues.First().CreateNewPointer();
                        }
                    }
                }
            }
        }

        #endregion

        #region Delete

        /// <inheritdoc/>
        public override bool CanDelete(User user)
        {
            // Deletion is allowed for the given user only when that user has editor access to the
            // parameter's component.
            return this.Parameter.Component.HasAccess(user, ComponentAccessType.Editor);
        }

        /// <inheritdoc/>
        public override void Delete(User user)
        {
            // The removal uses the role of the current user from usersManager.
            ComponentParameters.RemoveParameter(this.Parameter.Component, this.Parameter, this.usersManager.CurrentUser.Role);
        }

        /// <inheritdoc/>
        public override IEnumerable<BaseProblemVM> GetDeleteProblems(IEnumerable<BaseComponentListVM> allDeletingObjects)
        {
            // Calculations that are being deleted in the same operation are not counted. If
            // calculations A and B reference the parameter and A is also being deleted, the
            // problem lists only B.
            List<Calculation> referencingCalculations = Parameter.GetReferencingCalculations()
                                                        .Where(x => !allDeletingObjects.Any(dc => dc is ComponentListCalculationVM && ((ComponentListCalculationVM)dc).Calculation == x))
                                                        .ToList();

            if (referencingCalculations.Count > 0)
            {
                // An iterator, so the query runs only when the caller enumerates the result, and
                // at most one problem is produced.
                yield return new ParameterInCalculationProblemVM(this.Parameter, referencingCalculations, this.usersManager);
            }
        }

        #endregion

        #region Command Methods

        private void OnStartEditCommand()
        {
            // The condition is checked again because the command can be invoked without its
            // CanExecute having been queried.
            if (this.OnStartEditCommand_CanExecute())
            {
                this.IsEditing = true;
                this.BringIntoView();
            }
        }

        private bool OnStartEditCommand_CanExecute()
        {
            return !this.ComponentListVM.IsReadOnlyList &&
                   this.Parameter.Component.HasAccess(usersManager.CurrentUser, ComponentAccessType.Editor) &&
                   this.Parameter.AllowedOperations.HasFlag(ParameterOperations.EditName);
        }

        private bool HasValuePointer()
        {
            return this.Parameter.MultiValuePointer != null;
        }

        private void OnResetCommand()
        {
            if (this.OnRemoveCommand_CanExecute())
            {
                // Acts on every selected parameter, not just this row. Each one gets a fresh
                // pointer into the value field it already uses.
                this.ComponentListVM.SelectedParameters.ForEach(x => 
                {
                    x.Parameter.MultiValuePointer = x.Parameter.MultiValuePointer.ValueField.CreateNewPointer();
                });
            }
        }

        private bool OnResetCommand_CanExecute()
        {
            // All returns true for an empty selection, so with nothing selected only the
            // read-only-list check decides.
            return !this.ComponentListVM.IsReadOnlyList &&
                   this.ComponentListVM.SelectedParameters.All(x =>
                        x.Parameter.Component.HasAccess(this.usersManager.CurrentUser, ComponentAccessType.Editor) && x.HasValuePointer() &&
                        x.Parameter.AllowedOperations.HasFlag(ParameterOperations.EditValue));
        }

        private void OnRemoveCommand()
        {
            if (this.OnRemoveCommand_CanExecute())
            {
                // Clears the pointer on every selected parameter, which makes their values
                // editable again where the other conditions allow it.
                this.ComponentListVM.SelectedParameters.ForEach(x =>
                {
                    x.Parameter.MultiValuePointer = null;
                });
            }
        }

        private bool OnRemoveCommand_CanExecute()
        {
            // Requires that every selected parameter has a pointer, editor access for the current
            // user and the EditValue permission.
            return !this.ComponentListVM.IsReadOnlyList &&
                   this.ComponentListVM.SelectedParameters.All(x =>
                        x.Parameter.Component.HasAccess(this.usersManager.CurrentUser, ComponentAccessType.Editor) && x.HasValuePointer() &&
                        x.Parameter.AllowedOperations.HasFlag(ParameterOperations.EditValue));
        }

        private void OnSelectValuePointerCommand()
        {
            if (this.OnSelectValuePointerCommand_CanExecute())
            {
                // The dialog is built from the main window's value manager and is owned by the
                // main window.
                var mainWindow = this.ServiceProvider.GetService<MainWindowVM>();

                SelectValueFieldDialogVM dialogVM = new SelectValueFieldDialogVM(mainWindow.ProjectData.ValueManager, this.ServiceProvider);
                SelectValueFieldDialog selectValueDialog = new SelectValueFieldDialog(dialogVM)
                {
                    Owner = mainWindow.Window
                };

                // Preselects the field the parameter currently points to by expanding its type
                // group and scrolling to it. If no group or field matches, nothing is preselected.
                if (this.Parameter.MultiValuePointer != null)
                {
                    var group = dialogVM.Groups.FirstOrDefault(x => x.Type == this.Parameter.MultiValuePointer.ValueField.MVType);
                    if (group != null)
                    {
                        var field = group.Fields.FirstOrDefault(x => x.Field == this.Parameter.MultiValuePointer.ValueField);
                        if (field != null)
                        {
                            group.IsExpanded = true;
                            field.IsSelected = true;
                            field.BringIntoView();
                        }
                    }
                }

                // Nothing changes when the dialog is cancelled or closed without a selection. On
                // OK, each selected parameter gets its own new pointer to the chosen field.
                if (selectValueDialog.ShowWindowDialog() == true)
                {
                    if (selectValueDialog.VM.SelectedItem != null)
                    {
                        this.ComponentListVM.SelectedParameters.ForEach(x =>
                        {
                            x.Parameter.MultiValuePointer = selectValueDialog.VM.SelectedItem.CreateNewPointer();
                        });
                    }
                }

            }
        }

        private bool OnSelectValuePointerCommand_CanExecute()
        {
            // Unlike reset and remove, this command does not require an existing pointer, so it
            // can assign the first one.
            return !this.ComponentListVM.IsReadOnlyList &&
                   this.ComponentListVM.SelectedParameters.All(x =>
                        x.Parameter.Component.HasAccess(this.usersManager.CurrentUser, ComponentAccessType.Editor) &&
                        x.Parameter.AllowedOperations.HasFlag(ParameterOperations.EditValue));
        }

        #endregion

        #region Error Handling/IDisposable Support

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // Detaches the handlers that the constructor attached, and only on the first call
                // thanks to the IsDisposed check.
                this.Parameter.PropertyChanged -= Parameter_PropertyChanged;
                if (this.parameterComponent != null)
                    this.parameterComponent.AccessChanged -= Component_AccessChanged;
            }
            base.Dispose(disposing);
        }

        /// <inheritdoc/>
        protected override void OnErrorsChanged(bool notifyParent)
        {
            // Errors are rebuilt from scratch. Because the checks form an else-if chain, at most
            // one entry is added and the first matching flag wins, so a state with both NaN and
            // Range shows only the NaN warning.
            this.Errors.Clear();
            bool hasError = false;
            bool hasWarning = false;
            if (this.Parameter.State.HasFlag(ParameterValidity.NaN))
            {
                hasWarning = true;
                this.Errors.Add(new ComponentListErrorVM(ComponentListItemState.Warning, SIMULTAN.Lang.CM_STATE_PARAM_NAN, this, this.ComponentListVM));
            }
            else if (this.Parameter.State.HasFlag(ParameterValidity.Range))
            {
                hasError = true;
                this.Errors.Add(new ComponentListErrorVM(ComponentListItemState.Error, String.Format(SIMULTAN.Lang.CM_STATE_PARAM_OUTOFRANGE, this.Parameter.ValueCurrent,
                    this.Parameter.ValueMin, this.Parameter.ValueMax), this, this.ComponentListVM));
            }
            else if (this.Parameter.State.HasFlag(ParameterValidity.Reference))
            {
                // Searches the components this component references for one that has a parameter
                // with the same name; a Reference flag without such a match adds no entry and
                // leaves the state None.
                var duplicateFromComponents = this.Parameter.Component.ReferencedComponents.Select(x => x.Reference).Where(x => x != null);
                ParameterStructure.Component.Component duplicateSouce = duplicateFromComponents.FirstOrDefault(x => x.ContainedParameters.Any(p => p.Value.Name == this.Parameter.Name));
                if (duplicateSouce != null)
                {
                    hasWarning = true;
                    this.Errors.Add(new ComponentListErrorVM(ComponentListItemState.Warning, String.Format(SIMULTAN.Lang.CM_STATE_PARAM_HIDESREFERENCE, duplicateSouce.Name), this, this.ComponentListVM));
                }
            }
            else if (this.Parameter.State.HasFlag(ParameterValidity.Error))
            {
                hasError = true;
                this.Errors.Add(new ComponentListErrorVM(ComponentListItemState.Error, SIMULTAN.Lang.CM_STATE_PARAM_REFNOTFOUND, this, this.ComponentListVM));
            }

            // An error outranks a warning; with no entries at all, the state is None.
            if (hasError)
                this.ErrorState = ComponentListItemState.Error;
            else if (hasWarning)
                this.ErrorState = ComponentListItemState.Warning;
            else
                this.ErrorState = ComponentListItemState.None;

            // The owning component row recomputes its own errors, which lets its state reflect
            // this parameter.
            if (notifyParent)
                componentVM.NotifyErrorsChanged();
        }

        #endregion
    }
}
