using ParameterStructure.Component;
using ParameterStructure.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Component = ParameterStructure.Component.Component;

namespace ComponentBuilder.ViewNEW.Components.InstanceViewer
{
    /// <summary>
    /// Custom Type Descriptor that emits Property Descriptors for editing the properties of a given Instance Configuration
    /// </summary>
    public class GeometricRelationTypeDescriptor : CustomTypeDescriptor
    {
        /// <summary>
        /// The geometric relation whose configuration will be edited
        /// </summary>
        private GeometricRelationship geomRelation;
        
        /// <summary>
        /// The corresponding view model
        /// </summary>
        private GeometricRelationInstancePropertyVM geomRelPropVM;
        
        /// <summary>
        /// The corresponding component
        /// </summary>
        private Component component;

        /// <summary>
        /// Creates a Custom Type Descriptor that emits Property Descriptors for editing the properties of a given Instance Configuration
        /// </summary>
        /// <param name="component"></param>
        /// <param name="geomRelation"></param>
        /// <param name="geomRelPropVM"></param>
        public GeometricRelationTypeDescriptor(Component component, GeometricRelationship geomRelation, GeometricRelationInstancePropertyVM geomRelPropVM)
        {
            this.geomRelation = geomRelation;
            this.geomRelPropVM = geomRelPropVM;
            this.component = component;
        }

        /// <summary>
        /// Returns the property descriptors for this object.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.ComponentModel.PropertyDescriptorCollection"></see> containing the property descriptions for the object represented by this type descriptor.
        /// </returns>
        public override PropertyDescriptorCollection GetProperties()
        {
            // The view model's ordinary properties, such as Name, are merged after the dynamic
            // ones.
            var baseProperties = TypeDescriptor.GetProperties(this.geomRelPropVM);
            // One descriptor per stored instance value. The set follows the dictionary's keys each
            // time this is called, so added or removed keys show up on the next query.
            var instanceValues = geomRelation.InstanceParameterValuesPersistent.Select(x => new GeometricRelationPropertyDescriptor(this.component, this.geomRelation, x.Key)).ToList();

            List<PropertyDescriptor> result = instanceValues.ToList<PropertyDescriptor>();
            foreach (PropertyDescriptor base_prop in baseProperties)

                result.Add(base_prop);
            return new PropertyDescriptorCollection(result.ToArray());
        }

        /// <summary>
        /// Returns an object that contains the property described by the specified property descriptor.
        /// </summary>
        /// <param name="pd">The property descriptor for which to retrieve the owning object.</param>
        /// <returns>
        /// An <see cref="T:System.Object"></see> that owns the given property specified by the type descriptor.
        /// </returns>
        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Dynamic descriptors read through the relation they hold. Everything else belongs to
            // the view model, so reflection-based descriptors get the right target.
            if (pd is GeometricRelationPropertyDescriptor)
                return this;
            else
                return this.geomRelPropVM;
        }
    }

}
