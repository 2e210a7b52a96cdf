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
        /// <summary>
        /// Creates a new target description.
        /// </summary>
        /// <param name="targetObject">The object whose property receives the value</param>
        /// <param name="targetProperty">The property: a <see cref="DependencyProperty"/> or a <see cref="System.Reflection.PropertyInfo"/></param>
        /// <param name="targetPropertyType">The type of the property</param>
        internal TargetInfo(object targetObject, object targetProperty, Type targetPropertyType)
        {
            this.TargetObject = targetObject;
            this.TargetProperty = targetProperty;
            this.TargetPropertyType = targetPropertyType;
        }

        /// <summary>
        /// The object whose property receives the value
        /// </summary>
        internal object TargetObject { get; private set; }
        /// <summary>
        /// The property that receives the value
        /// </summary>
        internal object TargetProperty { get; private set; }
        /// <summary>
        /// The type of the property
        /// </summary>
        public Type TargetPropertyType { get; private set; }
    }
}
