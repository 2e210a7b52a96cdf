/*
 * Attribute that pairs a requested access type with a parent-component access type. It may appear
 * several times on one property.
 */
using ParameterStructure.Component;
using System;

namespace ComponentBuilder.ViewNEW.Components.Components
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class RequiresParentPermissionAttribute : Attribute
    {
        public ComponentAccessType RequestedAccess { get; private set; }
        public ComponentAccessType ParentAccess { get; private set; }
        public RequiresParentPermissionAttribute(ComponentAccessType requestedAccess, ComponentAccessType parentAccess) : base()
        {
            this.RequestedAccess = requestedAccess;
            this.ParentAccess = parentAccess;
        }

        /// <summary>
        /// Returning the instance keeps each of several instances on one property distinct. The
        /// default TypeId, the attribute type, would merge them into one.
        /// </summary>
        public override object TypeId { get { return this; } }
    }
}
