using ParameterStructure.Algorithms.Component;
using ParameterStructure.Parameter;
using System;
using System.Collections.Generic;
using System.Linq;
using ComponentType = ParameterStructure.Component.Component;
using FactoryType = ParameterStructure.Component.ComponentFactory;
using ParameterType = ParameterStructure.Parameter.Parameter;

namespace ParameterStructure.Algorithms.ComponentFactory
{
    /// <summary>
    /// How an important parameter is shown in summaries
    /// </summary>
    public class ImportantParamVis
    {
        /// <summary>
        /// The name of the parameter
        /// </summary>
        public string ParameterName { get; }

        /// <summary>
        /// The meaning of the reserved name
        /// </summary>
        public string Definition { get; }

        /// <summary>
        /// The color of the group of the reserved name as 0xAARRGGBB
        /// </summary>
        public uint ColorArgb { get; }

        /// <summary>
        /// Creates the display information
        /// </summary>
        public ImportantParamVis(string parameterName, string definition, uint colorArgb)
        {
            this.ParameterName = parameterName;
            this.Definition = definition;
            this.ColorArgb = colorArgb;
        }
    }

    /// <summary>
    /// Operations on the parameters of all components of a factory
    /// </summary>
    public static class ComponentFactoryManagementParameters
    {
        /// <summary>
        /// Collects the important parameters of the factory: those with a reserved name
        /// (<see cref="ParameterType.RESERVED_NAMES"/>). The three lists line up by index.
        /// </summary>
        /// <param name="parents">Per parameter the components from the root down to the parameter's component</param>
        /// <param name="visualizations">Per parameter how it is shown</param>
        public static void GetImportantParameters(FactoryType factory, out List<ParameterType> parameters, out List<List<ComponentType>> parents,
            out List<ImportantParamVis> visualizations)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));

            parameters = new List<ParameterType>();
            parents = new List<List<ComponentType>>();
            visualizations = new List<ImportantParamVis>();

            var reserved = ParameterType.RESERVED_NAMES.Where(x => x.Name != null).GroupBy(x => x.Name).ToDictionary(x => x.Key, x => x.First());
            foreach (var component in factory.GetAllComponents())
            {
                foreach (var parameter in component.ContainedParameters.Values.Where(x => x != null))
                {
                    if (parameter.Name != null && reserved.TryGetValue(parameter.Name, out var record))
                    {
                        parameters.Add(parameter);
                        parents.Add(ComponentStructure.GetPathFromRoot(component));
                        visualizations.Add(new ImportantParamVis(parameter.Name, record.Definition, record.ColorArgb));
                    }
                }
            }
        }

        /// <summary>
        /// Moves a parameter into another component of the factory. Calculations of its former component tree that can no
        /// longer reach it stop using it.
        /// </summary>
        /// <param name="factory">The factory of the target</param>
        /// <param name="target">The new component</param>
        /// <returns>False when the parameter may not be moved (<see cref="ParameterOperations.Move"/>) or already is in the target</returns>
        public static bool MoveParameter(FactoryType factory, ParameterType parameter, ComponentType target)
        {
            if (parameter == null) throw new ArgumentNullException(nameof(parameter));
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (factory != null && target.Factory != null && target.Factory != factory)
                throw new ArgumentException("The target component belongs to another factory", nameof(target));

            if (!parameter.AllowedOperations.HasFlag(ParameterOperations.Move) || parameter.Component == target)
                return false;

            var source = parameter.Component;
            source?.ContainedParameters.Remove(parameter.ID);
            target.ContainedParameters.Add(parameter.ID, parameter);
            ComponentCalculations.UnbindParametersOutsideOfSubtrees(source);
            return true;
        }
    }
}
