/*
 * Property attribute holding one boolean flag, set in the constructor and changeable through its
 * public setter.
 */
using System;

namespace ComponentBuilder.ViewNEW.Components.Components
{
    [AttributeUsage(AttributeTargets.Property)]
    public class WriteableAttribute : Attribute
    {
        public bool IsWriteable { get; set; }

        public WriteableAttribute(bool isWriteable) : base()
        {
            this.IsWriteable = isWriteable;
        }
    }
}
