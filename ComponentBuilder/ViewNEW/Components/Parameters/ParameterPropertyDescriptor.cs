using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using SIMULTAN;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Controls.TypeEditors;
using SIMULTAN.Util;
using System;
using System.ComponentModel;

namespace ComponentBuilder.ViewNEW.Components.Parameters
{
    /// <summary>
    /// Custom PropertyDescriptor for ParameterVMs to respect ParameterPermissions
    /// </summary>
    /// <seealso cref="PropertyDescriptor" />
    public class ParameterPropertyDescriptor : BaseModifierPropertyDescriptor
    {
        private ParameterPropertyVM value;
        private bool isReadOnly;

        private UsersManager usersManager;

        /// <summary>
        /// The ParameterWritePermission of the parent descriptor (one level higher; one time representing the ReferencingParameterVM)
        /// </summary>
        private ParameterWritePermissionAttribute writePermissionAttribute;

        /// <summary>
        /// Creates a new ParameterPropertyDescriptor
        /// </summary>
        /// <param name="descriptor">The descriptor of this property</param>
        /// <param name="value">The current value of lhs argument of the this property</param>
        public ParameterPropertyDescriptor(PropertyDescriptor descriptor, object value, UsersManager usersManager) : base(descriptor)
        {
            this.usersManager = usersManager;

            this.value = value as ParameterPropertyVM;
            // Anything other than a ParameterPropertyVM is rejected, because the permission checks
            // below read the parameter through it.
            if (this.value == null)
                throw new ArgumentException(string.Format(Lang.CM_EXC_PROP_WRONG_TYPE,
                    typeof(ParameterStructure.Component.Component).FullName,
                    value.GetType().FullName));

            // The permission comes from the parent descriptor, one level up, not from this
            // property. It is null when the parent carries no ParameterWritePermission attribute.
            this.writePermissionAttribute = (ParameterWritePermissionAttribute)ParentDescriptor.Attributes[typeof(ParameterWritePermissionAttribute)];

            // Read-only state is computed once here and not recomputed when rights or permissions
            // change later.
            UpdateReadonly();
        }

        /// <summary>
        /// Gets a value indicating whether this property is read-only
        /// </summary>
        public override bool IsReadOnly { get { return isReadOnly; } }

        /// <summary>
        /// Read-only checks run in order, and once a check sets read-only the later checks never
        /// clear it. The exception is the first check, which sets read-only and returns at once.
        /// </summary>
        private void UpdateReadonly()
        {
            // Base is ReadOnly
            if (value.IsReadOnly)
            {
                isReadOnly = true;
                return;
            }

            // HasPermission on ReferencingParameter
            if (writePermissionAttribute != null)
            {
                // The parameter's allowed operations must include the operation that the parent
                // attribute requires; otherwise the property is read-only.
                isReadOnly = !value.Parameter.AllowedOperations.HasFlag(writePermissionAttribute.RequiredOperation);
            }


            //Base Component AccessType
            var component = value.Parameter.Component;
            if (component != null)
            {
                // Write access is looked up for the current user's role on the owning component.
                // The component check is skipped when the parameter has no component.
                ComponentAccessTracker access = component.AccessLocal[this.usersManager.CurrentUser.Role];
                isReadOnly |= !access.AccessTypeFlags.HasFlag(ComponentAccessType.Write);
            }

            //Parent PropertyDescriptor isReadOnly -> same result
            isReadOnly |= ParentDescriptor.IsReadOnly;
        }
    }
}
