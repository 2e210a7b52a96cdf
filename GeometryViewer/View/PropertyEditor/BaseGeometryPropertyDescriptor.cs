/*
 * Wraps a property descriptor of a geometry view model and marks the property read-only when the
 * base descriptor does, or when a RequiresGeometryPermissionAttribute names a permission missing
 * from the model's geometry permissions.
 */
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using SIMULTAN.UI.Controls.PropertyEditor;
using System;
using System.ComponentModel;

namespace GeometryViewer.View.PropertyEditor
{
    internal class BaseGeometryPropertyDescriptor : BaseModifierPropertyDescriptor
    {
        private BaseGeometryPropertyVM value;
        bool isReadOnly = false;

        public override bool IsReadOnly => this.isReadOnly || base.IsReadOnly;

        public BaseGeometryPropertyDescriptor(PropertyDescriptor descriptor, BaseGeometryPropertyVM value) : base(descriptor)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value) + " may not be null"); }
            this.value = value;

            var requireAdapterPermissionAttr = descriptor.Attributes[typeof(RequiresGeometryPermissionAttribute)] as RequiresGeometryPermissionAttribute;

            // Without the attribute the flag stays false, which leaves the decision to the base
            // descriptor.
            if (requireAdapterPermissionAttr != null)
                this.isReadOnly = !value.Model.Model.Permissions.GeometryPermissions.HasFlag(requireAdapterPermissionAttr.Permission);
        }
    }
}
