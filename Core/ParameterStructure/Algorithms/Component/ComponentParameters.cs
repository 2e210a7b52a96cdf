using ParameterStructure.Component;
using ParameterStructure.Values;
using System;
using System.Collections.Generic;
using System.Linq;
using ComponentType = ParameterStructure.Component.Component;
using ParameterType = ParameterStructure.Parameter.Parameter;

namespace ParameterStructure.Algorithms.Component
{
    /// <summary>
    /// Adding, copying, removing and aggregating the parameters of components
    /// </summary>
    public static class ComponentParameters
    {
        /// <summary>
        /// Adds a parameter to a component
        /// </summary>
        /// <param name="parameter">The parameter; it must not belong to another component</param>
        /// <param name="role">The role of the user</param>
        /// <returns>False when the role may not write the component</returns>
        public static bool AddParameter(ComponentType component, ParameterType parameter, ComponentManagerType role)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (parameter == null) throw new ArgumentNullException(nameof(parameter));
            if (parameter.Component != null && parameter.Component != component)
                throw new ArgumentException("The parameter belongs to another component", nameof(parameter));

            if (!component.HasAccess(role, ComponentAccessType.Write))
                return false;
            if (!component.ContainedParameters.ContainsKey(parameter.ID))
                component.ContainedParameters.Add(parameter.ID, parameter);
            component.AccessLocal.RecordWriteAccess(role);
            return true;
        }

        /// <summary>
        /// Adds a copy of a parameter to a component
        /// </summary>
        /// <param name="original">The parameter to copy</param>
        /// <param name="role">The role of the user</param>
        /// <returns>The copy, or null when the role may not write the component</returns>
        public static ParameterType AddCopyOfParameter(ComponentType component, ParameterType original, ComponentManagerType role)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (original == null) throw new ArgumentNullException(nameof(original));
            if (!component.HasAccess(role, ComponentAccessType.Write))
                return null;

            var copy = new ParameterType(original);
            AddParameter(component, copy, role);
            return copy;
        }

        /// <summary>
        /// Removes a parameter from its component. Calculations stop using it, and mappings that use it lose the pairs.
        /// </summary>
        /// <param name="role">The role of the user</param>
        /// <returns>False when the role may not write the component or the parameter is not in it</returns>
        public static bool RemoveParameter(ComponentType component, ParameterType parameter, ComponentManagerType role)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (parameter == null) throw new ArgumentNullException(nameof(parameter));
            if (!component.HasAccess(role, ComponentAccessType.Write) || !component.ContainedParameters.ContainsKey(parameter.ID))
                return false;

            var single = new[] { parameter };
            foreach (var calc in parameter.GetReferencingCalculations())
                ComponentCalculations.UnbindParameters(calc, single);
            ComponentMapping.RemoveParameterFromMappings(component, parameter);

            parameter.MultiValuePointer = null;
            component.ContainedParameters.Remove(parameter.ID);
            component.AccessLocal.RecordWriteAccess(role);
            return true;
        }

        /// <summary>
        /// Sets every parameter of the component that also exists (by name) in at least one of its sub-components to the
        /// sum of the values in the sub-components. Parameters that are user inputs (<see cref="InfoFlow.Input"/>), type
        /// parameters and parameters taken from references are not changed. When recursive, the sub-components are
        /// aggregated first, so values add up from the bottom of the tree.
        /// </summary>
        /// <param name="recursive">True to aggregate the whole subtree</param>
        /// <param name="valueFactory">The value fields of the project; parameters that take their value from a value field
        /// keep it and are not aggregated</param>
        /// <returns>The aggregated parameters</returns>
        public static List<ParameterType> PerformAggregation(ComponentType component, bool recursive, MultiValueFactory valueFactory)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));

            var children = component.ContainedComponents.Values.Where(x => x != null).ToList();
            if (recursive)
                foreach (var child in children)
                    PerformAggregation(child, true, valueFactory);

            var aggregated = new List<ParameterType>();
            foreach (var parameter in component.ContainedParameters.Values.Where(x => x != null).ToList())
            {
                if (parameter.Propagation == InfoFlow.Input || parameter.Propagation == InfoFlow.TYPE || parameter.Propagation == InfoFlow.REF_IN)
                    continue;
                if (parameter.MultiValuePointer != null && (valueFactory == null || valueFactory.ValueRecord.Contains(parameter.MultiValuePointer.ValueField)))
                    continue;

                var sources = children.SelectMany(c => c.ContainedParameters.Values.Where(p => p != null && p.Name == parameter.Name)).ToList();
                if (sources.Count > 0)
                {
                    parameter.ValueCurrent = sources.Sum(x => x.ValueCurrent);
                    aggregated.Add(parameter);
                }
            }
            return aggregated;
        }
    }
}
