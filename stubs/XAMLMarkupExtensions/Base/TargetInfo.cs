// Stand-in for the outside library XAMLMarkupExtensions: a target that a markup extension has provided its value to,
// written from the callers of this program.
using System;
using System.Windows;

namespace XAMLMarkupExtensions.Base
{
    /// <summary>
    /// One object and property that a <see cref="NestedMarkupExtension"/> provides its value to.
    /// </summary>
    public class TargetInfo
    {
        internal TargetInfo(object targetObject, object targetProperty, Type targetPropertyType)
        {
            this.TargetObject = targetObject;
            this.TargetProperty = targetProperty;
            this.TargetPropertyType = targetPropertyType;
        }

        /// <summary>
        /// The object whose property receives the value
        /// </summary>
        internal object TargetObject { get; }
        /// <summary>
        /// The property that receives the value: a <see cref="DependencyProperty"/> or a <see cref="System.Reflection.PropertyInfo"/>
        /// </summary>
        internal object TargetProperty { get; }
        /// <summary>
        /// The type of the property
        /// </summary>
        public Type TargetPropertyType { get; }
    }
}
