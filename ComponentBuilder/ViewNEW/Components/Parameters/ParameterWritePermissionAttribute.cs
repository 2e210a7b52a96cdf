/*
 * Marks a property, once at most, with the ParameterOperations flag stored in RequiredOperation.
 */
using ParameterStructure.Parameter;
using System;

namespace ComponentBuilder.ViewNEW.Components.Parameters
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ParameterWritePermissionAttribute : Attribute
    {
        public ParameterOperations RequiredOperation { get; private set; }

        public ParameterWritePermissionAttribute(ParameterOperations requiredPermission)
        {
            this.RequiredOperation = requiredPermission;
        }
    }
}
