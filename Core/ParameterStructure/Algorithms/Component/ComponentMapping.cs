using ParameterStructure.Assets;
using ParameterStructure.EXCEL;
using ParameterStructure.Mapping;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ComponentType = ParameterStructure.Component.Component;
using ParameterType = ParameterStructure.Parameter.Parameter;

namespace ParameterStructure.Algorithms.Component
{
    /// <summary>
    /// The connections of components to other things: calculator mappings, assets and excel tool rules
    /// </summary>
    public static class ComponentMapping
    {
        #region Calculator mappings

        /// <summary>
        /// Creates an empty mapping of the component to a calculator component
        /// </summary>
        /// <param name="component">The data component</param>
        /// <param name="name">The name of the mapping</param>
        /// <param name="calculator">The calculator component</param>
        public static CalculatorMapping CreateMappingTo(ComponentType component, string name, ComponentType calculator)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (calculator == null) throw new ArgumentNullException(nameof(calculator));

            var mapping = new CalculatorMapping(name, calculator);
            component.CalculatorMappings.Add(mapping);
            calculator.MappedToBy.Add(component);
            return mapping;
        }

        /// <summary>
        /// Removes a mapping from the component
        /// </summary>
        /// <returns>False when the component does not have the mapping</returns>
        public static bool RemoveMapping(ComponentType component, CalculatorMapping mapping)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (mapping == null) throw new ArgumentNullException(nameof(mapping));

            if (!component.CalculatorMappings.Remove(mapping))
                return false;
            mapping.Calculator?.MappedToBy.Remove(component);
            return true;
        }

        /// <summary>
        /// Evaluates all mappings of the component (and, when recursive, of its sub-components; sub-components first)
        /// </summary>
        /// <param name="recursive">True to include the sub-components</param>
        /// <returns>The mappings that could not be evaluated because of errors</returns>
        public static List<CalculatorMapping> EvaluateAllMappings(ComponentType component, bool recursive)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));

            var failed = new List<CalculatorMapping>();
            if (recursive)
                foreach (var child in component.ContainedComponents.Values.Where(x => x != null).ToList())
                    failed.AddRange(EvaluateAllMappings(child, true));

            foreach (var mapping in component.CalculatorMappings.ToList())
                if (!mapping.Evaluate(component))
                    failed.Add(mapping);
            return failed;
        }

        /// <summary>
        /// Removes all pairs that use the parameter from the mappings of its component and from the mappings of the
        /// components that use the component as calculator
        /// </summary>
        internal static void RemoveParameterFromMappings(ComponentType component, ParameterType parameter)
        {
            var mappings = component.CalculatorMappings.Concat(component.MappedToBy.SelectMany(x => x.CalculatorMappings)).ToList();
            foreach (var mapping in mappings)
            {
                foreach (var pair in mapping.InputMapping.Where(x => x.DataParameter == parameter || x.CalculatorParameter == parameter).ToList())
                    mapping.InputMapping.Remove(pair);
                foreach (var pair in mapping.OutputMapping.Where(x => x.DataParameter == parameter || x.CalculatorParameter == parameter).ToList())
                    mapping.OutputMapping.Remove(pair);
            }
        }

        #endregion

        #region Assets

        /// <summary>
        /// Ties a resource file to the component (through the asset manager of its factory)
        /// </summary>
        /// <param name="resource">The resource file</param>
        /// <param name="containedObjectId">The part of the resource (e.g. a page), empty for all of it</param>
        public static Asset AddAsset(ComponentType component, ResourceFileEntry resource, string containedObjectId)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (resource == null) throw new ArgumentNullException(nameof(resource));
            if (component.Factory == null)
                throw new InvalidOperationException("The component does not belong to a project");

            var asset = component.Factory.GeneralAssetManager.CreateAsset(component.ID.LocalId, resource.Key, containedObjectId);
            if (!component.ReferencedAssets.Contains(asset))
                component.ReferencedAssets.Add(asset);
            return asset;
        }

        /// <summary>
        /// Removes an asset from the component and releases it in the asset manager
        /// </summary>
        /// <returns>False when the component does not have the asset</returns>
        public static bool RemoveAsset(ComponentType component, Asset asset)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (asset == null) throw new ArgumentNullException(nameof(asset));

            if (!component.ReferencedAssets.Remove(asset))
                return false;
            asset.Manager?.RemoveAsset(asset, component.ID.LocalId);
            return true;
        }

        #endregion

        #region Excel tools

        /// <summary>
        /// Stores the rule that maps the component (at the given path) with an excel tool
        /// </summary>
        /// <param name="path">The path of the occurrence (see <see cref="Component2ExcelMappingDisplay.GetPath"/>)</param>
        /// <param name="replace">True to replace a rule stored for the same path</param>
        /// <returns>False when a rule exists for the path and is not replaced</returns>
        public static bool AddComponent2ExcelMappingRule(ComponentType component, string path, ExcelTool tool, ExcelMappingNode rule, bool replace)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (tool == null) throw new ArgumentNullException(nameof(tool));
            if (rule == null) throw new ArgumentNullException(nameof(rule));

            if (!component.MappingsPerExcelTool.TryGetValue(tool.Name, out var rules))
            {
                rules = new Dictionary<string, ExcelMappingNode>();
                component.MappingsPerExcelTool.Add(tool.Name, rules);
            }
            if (rules.ContainsKey(path ?? string.Empty) && !replace)
                return false;
            rules[path ?? string.Empty] = rule;
            return true;
        }

        /// <summary>
        /// Removes the rule stored for the path and tool
        /// </summary>
        /// <returns>False when there is none</returns>
        public static bool RemoveComponent2ExcelMappingRule(ComponentType component, string path, ExcelTool tool)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (tool == null) throw new ArgumentNullException(nameof(tool));

            if (!component.MappingsPerExcelTool.TryGetValue(tool.Name, out var rules) || !rules.Remove(path ?? string.Empty))
                return false;
            if (rules.Count == 0)
                component.MappingsPerExcelTool.Remove(tool.Name);
            return true;
        }

        /// <summary>
        /// Returns true when the component has rules for the tool
        /// </summary>
        /// <param name="toolName">The name of the tool</param>
        /// <param name="excelRowIds">Receives, per rule, the local id of the component the path of the rule starts at</param>
        /// <param name="hasGlobalMappings">Set when the component is mapped as the start of a path (not only inside another component)</param>
        /// <param name="modelIds">Receives the local ids of all components on the paths of the rules (each once)</param>
        public static bool HasComponent2ExcelMappingsTo(ComponentType component, string toolName, ref List<long> excelRowIds,
            ref bool hasGlobalMappings, ref List<long> modelIds)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (excelRowIds == null) excelRowIds = new List<long>();
            if (modelIds == null) modelIds = new List<long>();

            if (toolName == null || !component.MappingsPerExcelTool.TryGetValue(toolName, out var rules) || rules.Count == 0)
                return false;

            foreach (var path in rules.Keys)
            {
                var ids = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => long.Parse(x, CultureInfo.InvariantCulture)).ToList();
                if (ids.Count == 0)
                    continue;
                excelRowIds.Add(ids[0]);
                if (ids.Count == 1 && ids[0] == component.ID.LocalId)
                    hasGlobalMappings = true;
                foreach (var id in ids)
                    if (!modelIds.Contains(id))
                        modelIds.Add(id);
            }
            return true;
        }

        #endregion
    }
}
