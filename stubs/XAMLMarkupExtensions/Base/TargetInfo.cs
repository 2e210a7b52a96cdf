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
        /// <param name="targetPropertyIndex">The index inside a collection property, -1 when the property is not a collection</param>
        public TargetInfo(object targetObject, object targetProperty, Type targetPropertyType, int targetPropertyIndex)
        {
            this.TargetObject = targetObject;
            this.TargetProperty = targetProperty;
            this.TargetPropertyType = targetPropertyType;
            this.TargetPropertyIndex = targetPropertyIndex;
        }

        /// <summary>
        /// The object whose property receives the value
        /// </summary>
        public object TargetObject { get; private set; }
        /// <summary>
        /// The property that receives the value
        /// </summary>
        public object TargetProperty { get; private set; }
        /// <summary>
        /// The type of the property
        /// </summary>
        public Type TargetPropertyType { get; private set; }
        /// <summary>
        /// The index inside a collection property, -1 when the property is not a collection
        /// </summary>
        public int TargetPropertyIndex { get; private set; }

        /// <summary>
        /// True when the target object is a <see cref="DependencyObject"/>
        /// </summary>
        public bool IsDependencyObject { get { return this.TargetObject is DependencyObject; } }
        /// <summary>
        /// True when the target is a real object (not another nested markup extension)
        /// </summary>
        public bool IsEndpoint { get { return !(this.TargetObject is NestedMarkupExtension); } }
    }
}
