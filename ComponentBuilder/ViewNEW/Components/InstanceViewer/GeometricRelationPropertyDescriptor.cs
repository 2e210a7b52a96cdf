using ParameterStructure.Component;
using ParameterStructure.Geometry;
using ParameterStructure.Parameter;
using SIMULTAN;
using System;
using System.ComponentModel;
using System.Linq;
using Component = ParameterStructure.Component.Component;

namespace ComponentBuilder.ViewNEW.Components.InstanceViewer
{
    /// <summary>
    /// Property Descriptor for the parameters of a GeometricRelation/InstanceConfiguration
    /// </summary>
    public class GeometricRelationPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// The Geometric Relation whose configuration we want to edit
        /// </summary>
        private GeometricRelationship geomRelation;

        /// <summary>
        /// The string key that identifies the parameter we want to edit
        /// Same as components key in the GeometricRelation's InstanceParameterValuesPersistent
        /// </summary>
        public string Key { get;set; }

        /// <summary>
        /// The parameter behind the key (that we also have in the Component)
        /// </summary>
        public Parameter Parameter { get; set; }

        /// <summary>
        /// Creates a new PropertyDescriptor for the given GeometricRelation and parameter whose instance config can be changed
        /// </summary>
        /// <param name="comp"></param>
        /// <param name="geomRelation"></param>
        /// <param name="parameterKey"></param>
        public GeometricRelationPropertyDescriptor(Component comp, GeometricRelationship geomRelation, String parameterKey) : base(parameterKey, new Attribute[] {new CategoryAttribute(Lang.CM_INSTANCEVIEWER_PROP_CATEGORY_PROPERTIES)})
        {
            // The descriptor is named after the parameter key and placed in the properties
            // category, so each instance value becomes its own editable row.
            this.geomRelation = geomRelation;
            this.Key = parameterKey;
            // Matches by name only, taking the first hit. With no match Parameter is null, and the
            // row is read-only.
            this.Parameter = comp.ContainedParameters.Values.FirstOrDefault(x => x.Name == Key);
        }
        
        /// <summary>
        /// Gets the type of the component this property is bound to.
        /// </summary>
        /// <value>
        /// The type of the component.
        /// </value>
        public override Type ComponentType
        {
            // The owner passed to GetValue and SetValue is the type descriptor, matching
            // GetPropertyOwner. The component argument is ignored.
            get { return typeof(GeometricRelationTypeDescriptor); }
        }

        /// <summary>
        /// Gets a value indicating whether this property is read-only.
        /// </summary>
        public override bool IsReadOnly
        {
            // Editable only when a matching parameter exists and allows WRITE.
            get { return Parameter == null || !Parameter.AllowedOperations.HasFlag(ParameterOperations.WRITE); }
        }

        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        /// <value>
        /// The type of the property.
        /// </value>
        public override Type PropertyType
        {
            // Instance values are always edited as doubles, whatever the parameter holds.
            get { return typeof(double); }
        }

        /// <summary>
        /// Returns whether resetting an object changes its value. Resetting is not supported.
        /// </summary>
        /// <param name="component">The component to test for reset capability.</param>
        /// <returns>
        /// Always false.
        /// </returns>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <summary>
        /// When overridden in a derived class, gets the current value of the property on a component.
        /// </summary>
        /// <param name="component">The component with the property for which to retrieve the value.</param>
        /// <returns>
        /// The value of a property for a given component.
        /// </returns>
        public override object GetValue(object component)
        {
            // Reads straight from the relation's dictionary by key. A key that has since been
            // removed makes this lookup fail.
            return this.geomRelation.InstanceParameterValuesPersistent[this.Key];
        }

        /// <summary>
        /// Resets the value for this property of the component. Resetting is not supported, so nothing happens.
        /// </summary>
        /// <param name="component">The component with the property value that is to be reset to the default value.</param>
        public override void ResetValue(object component)
        {
        }

        /// <summary>
        /// When overridden in a derived class, sets the value of the component to a different value.
        /// </summary>
        /// <param name="component">The component with the property value that is to be set.</param>
        /// <param name="value">The new value.</param>
        public override void SetValue(object component, object value)
        {
            // The cast requires a boxed double. The grid supplies one because PropertyType is
            // double.
            this.geomRelation.InstanceParameterValuesPersistent[this.Key] = (double)value;
        }

        /// <summary>
        /// Determines a value indicating whether the value of this property needs to be persisted.
        /// </summary>
        /// <param name="component">The component with the property to be examined for persistence.</param>
        /// <returns>
        /// Always false.
        /// </returns>
        public override bool ShouldSerializeValue(object component)
        {
            // Values are stored in the relation itself, not through designer serialization.
            return false;
        }
    }

}
