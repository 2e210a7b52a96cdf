/*
 * Adapter between a Parameter and the value editor. Value and ValuePointer read and write straight
 * through to the parameter. Changes on the parameter arrive through its PropertyChanged event and
 * are re-raised under the names this class exposes. Read-only state and value-field assignment
 * combine the parameter's own settings with the current user's access to the owning component. The
 * subscription made in the constructor is removed in Dispose.
 */
using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using ParameterStructure.Values;
using SIMULTAN.UI;
using System.Collections.Generic;
using System.ComponentModel;

namespace ComponentBuilder.ViewNEW.Components.Parameters
{
    public class ParameterValuePropertyVM : ViewModelBase
    {
        private Parameter parameter;
        private MainWindowVM mainWindowVM;
        private UsersManager usersManager;

        public MainWindowVM MainWindowVM => this.mainWindowVM;

        /// <summary>
        /// The setter raises nothing itself; notification arrives when the parameter reports
        /// ValueCurrent and the translation table maps it to Value.
        /// </summary>
        public double Value { get => this.parameter.ValueCurrent; set => this.parameter.ValueCurrent = value; }

        /// <summary>
        /// Read-only when the parameter has a value pointer, does not allow the Value operation, or
        /// has Source propagation. When it belongs to a component, it is also read-only if the
        /// current role lacks Edit in AccessLocal. Example: a parameter with no pointer, the Value
        /// operation allowed and no component is editable.
        /// </summary>
        public bool IsValueReadonly
        {
            get
            {
                if (this.parameter.Component != null)
                {
                    return this.parameter.MultiValuePointer != null
                            || !this.parameter.Component.AccessLocal[this.usersManager.CurrentUser.Role].AccessTypeFlags.HasFlag(ComponentAccessType.Edit)
                            || !this.parameter.AllowedOperations.HasFlag(ParameterOperations.Value)
                            || this.parameter.Propagation == InfoFlow.Source;
                }
                else
                {
                    return this.parameter.MultiValuePointer != null || !this.parameter.AllowedOperations.HasFlag(ParameterOperations.Value) || this.parameter.Propagation == InfoFlow.Source;
                }
            }
        }

        /// <summary>
        /// Assigning here replaces the parameter's pointer directly, without the same-field check
        /// that AssignValueField makes.
        /// </summary>
        public MultiValuePointer ValuePointer { get => this.parameter.MultiValuePointer; set => this.parameter.MultiValuePointer = value; }

        #region Translators

        /// <summary>
        /// Shared by all instances. A pointer change re-raises both ValuePointer and
        /// IsValueReadonly, because a pointer makes the value read-only. Changes to access rights
        /// or AllowedOperations have no entry and raise nothing here.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(ParameterStructure.Parameter.Parameter.ValueCurrent), new List<string>() { nameof(Value) } },
            { nameof(ParameterStructure.Parameter.Parameter.MultiValuePointer), new List<string>() { nameof(ValuePointer),  nameof(IsValueReadonly) } },
            { nameof(ParameterStructure.Parameter.Parameter.Propagation), new List<string>() { nameof(IsValueReadonly) } },
        };
        #endregion

        public ParameterValuePropertyVM(Parameter parameter, MainWindowVM mainWindowVM, UsersManager usersManager)
        {
            this.usersManager = usersManager;
            this.parameter = parameter;
            // The parameter holds a reference to this handler until Dispose removes it.
            this.parameter.PropertyChanged += this.Parameter_PropertyChanged;
            this.mainWindowVM = mainWindowVM;
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (propertyTranslation.ContainsKey(e.PropertyName))
            {
                propertyTranslation[e.PropertyName].ForEach(x => this.NotifyPropertyChanged(x));
            }
        }

        public void AssignValueField(MultiValue multiValue)
        {
            // A pointer that already targets the same field is kept; a new one is created only
            // when there is none or it targets another field.
            if (this.parameter.MultiValuePointer == null || this.parameter.MultiValuePointer.ValueField != multiValue)
            {
                this.parameter.MultiValuePointer = multiValue.CreateNewPointer();
            }
        }

        /// <summary>
        /// Unlike IsValueReadonly, this uses Component.HasAccess with the user object rather than
        /// AccessLocal indexed by role.
        /// </summary>
        public bool CanAssignValueField()
        {
            // Requires Edit access for the current user on the owning component; a parameter of the parameter list has none.
            return this.parameter.Component == null || this.parameter.Component.HasAccess(this.usersManager.CurrentUser, ComponentAccessType.Edit);
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check comes before base.Dispose runs, so a second call does not try
            // to unsubscribe again.
            if (!this.IsDisposed)
            {
                this.parameter.PropertyChanged -= this.Parameter_PropertyChanged;
            }

            base.Dispose(disposing);
        }
    }
}
