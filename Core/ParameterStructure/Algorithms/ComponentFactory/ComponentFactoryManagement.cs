using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.FlowNetworks;
using ParameterStructure.Geometry;
using ParameterStructure.Mapping;
using ParameterStructure.Referencing;
using ParameterStructure.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using CalculationType = ParameterStructure.Parameter.Calculation;
using ComponentType = ParameterStructure.Component.Component;
using FactoryType = ParameterStructure.Component.ComponentFactory;
using ParameterType = ParameterStructure.Parameter.Parameter;

namespace ParameterStructure.Algorithms.ComponentFactory
{
    /// <summary>
    /// Operations on the component record of a factory: copying, moving and removing components, and removing and copying
    /// networks
    /// </summary>
    public static class ComponentFactoryManagement
    {
        #region Components

        /// <summary>
        /// Copies a component with its whole subtree: parameters, calculations (bound to the copied parameters), references
        /// (references into the copied subtree point to the copies), assets, calculator mappings and access profiles. The copy
        /// gets new ids.
        /// </summary>
        /// <param name="factory">The factory that receives the copy</param>
        /// <param name="source">The component to copy</param>
        /// <param name="targetParent">The parent of the copy; null to make it a root component</param>
        /// <param name="slot">The slot of the copy in the parent (created when missing); ignored for root components</param>
        /// <param name="copyInstances">True to copy the geometric instances as well</param>
        /// <returns>The copy, or null when the slot in the parent is occupied</returns>
        public static ComponentType CopyComponent(FactoryType factory, ComponentType source, ComponentType targetParent, string slot, bool copyInstances)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            if (source == null) throw new ArgumentNullException(nameof(source));

            if (targetParent != null)
            {
                if (string.IsNullOrEmpty(slot))
                    throw new ArgumentException("A slot is needed to place the copy in a parent", nameof(slot));
                if (targetParent.ContainedComponents.TryGetValue(slot, out var occupant) && occupant != null)
                    return null;
            }

            var componentMap = new Dictionary<ComponentType, ComponentType>();
            var parameterMap = new Dictionary<ParameterType, ParameterType>();
            var copy = CopyStructure(factory, source, componentMap, parameterMap, copyInstances);
            CopyRelations(factory, componentMap, parameterMap);

            if (targetParent != null)
                targetParent.ContainedComponents[slot] = copy;
            else
            {
                copy.CurrentSlot = source.CurrentSlot;
                factory.ComponentRecord.Add(copy);
            }
            return copy;
        }

        private static ComponentType CopyStructure(FactoryType factory, ComponentType source, Dictionary<ComponentType, ComponentType> componentMap,
            Dictionary<ParameterType, ParameterType> parameterMap, bool copyInstances)
        {
            var copy = factory.CreateEmptyComponent(false, !source.IsAutomaticallyGenerated, source.AccessLocal);
            componentMap.Add(source, copy);

            copy.Name = source.Name;
            copy.Description = source.Description;
            copy.CurrentSlot = source.CurrentSlot;
            foreach (var s in source.FitsInSlots)
                copy.FitsInSlots.Add(s);
            copy.Visibility = source.Visibility;
            copy.SortingType = source.SortingType;
            copy.ComponentColorArgb = source.ComponentColorArgb;
            copy.SymbolId = source.SymbolId;
            copy.SymbolImage = source.SymbolImage;

            foreach (var parameter in source.ContainedParameters.Values.Where(x => x != null))
            {
                var parameterCopy = new ParameterType(parameter);
                parameterMap.Add(parameter, parameterCopy);
                copy.ContainedParameters.Add(parameterCopy.ID, parameterCopy);
            }

            foreach (var entry in source.ContainedComponents)
            {
                if (entry.Value == null)
                    copy.ContainedComponents.Add(entry.Key, null);
                else
                    copy.ContainedComponents.Add(entry.Key, CopyStructure(factory, entry.Value, componentMap, parameterMap, copyInstances));
            }

            if (copyInstances)
                foreach (var instance in source.GeometryInstances)
                    copy.GeometryInstances.Add(new GeometricRelationship(instance));

            return copy;
        }

        private static void CopyRelations(FactoryType factory, Dictionary<ComponentType, ComponentType> componentMap,
            Dictionary<ParameterType, ParameterType> parameterMap)
        {
            foreach (var pair in componentMap)
            {
                var source = pair.Key;
                var copy = pair.Value;

                foreach (var calc in source.ContainedCalculations)
                    copy.ContainedCalculations.Add(new CalculationType(calc, p => parameterMap.TryGetValue(p, out var mapped) ? mapped : null));

                foreach (var reference in source.ReferencedComponents)
                {
                    ComponentType target = null;
                    if (reference.Reference != null && !componentMap.TryGetValue(reference.Reference, out target))
                        target = reference.Reference;
                    copy.ReferencedComponents.Add(new ComponentReference(copy, target, reference.ReferenceFunction));
                }

                foreach (var asset in source.ReferencedAssets)
                    copy.ReferencedAssets.Add(factory.GeneralAssetManager.CreateAsset(copy.ID.LocalId, asset.ResourceKey, asset.ContainedObjectId));

                foreach (var mapping in source.CalculatorMappings)
                {
                    var calculator = mapping.Calculator != null && componentMap.TryGetValue(mapping.Calculator, out var mappedCalculator)
                        ? mappedCalculator : mapping.Calculator;
                    var mappingCopy = ComponentMapping.CreateMappingTo(copy, mapping.Name, calculator);
                    foreach (var p in mapping.InputMapping)
                        mappingCopy.InputMapping.Add(new CalculatorParameterMapping(Map(parameterMap, p.DataParameter), Map(parameterMap, p.CalculatorParameter)));
                    foreach (var p in mapping.OutputMapping)
                        mappingCopy.OutputMapping.Add(new CalculatorParameterMapping(Map(parameterMap, p.DataParameter), Map(parameterMap, p.CalculatorParameter)));
                }
            }
        }

        private static ParameterType Map(Dictionary<ParameterType, ParameterType> parameterMap, ParameterType parameter)
        {
            return parameterMap.TryGetValue(parameter, out var mapped) ? mapped : parameter;
        }

        /// <summary>
        /// Moves a component (with its subtree) into another parent or to the root components. In the new parent it gets
        /// the first free slot "base_0n" (n = 0, 1, ...) of its slot base. References to the component stay. Calculations
        /// of the former parents that no longer contain it stop using its parameters.
        /// </summary>
        /// <param name="component">The component to move</param>
        /// <param name="targetParent">The new parent; null for the root components</param>
        /// <param name="user">The user; needs write access on the component, its former parent and the new parent</param>
        /// <returns>False when the access is missing or the component would be moved into itself</returns>
        public static bool MoveComponent(FactoryType factory, ComponentType component, ComponentType targetParent, User user)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            if (component == null) throw new ArgumentNullException(nameof(component));

            if (!component.HasAccess(user, ComponentAccessType.Write))
                return false;
            if (component.Parent != null && !component.Parent.HasAccess(user, ComponentAccessType.Write))
                return false;
            if (targetParent != null && (!targetParent.HasAccess(user, ComponentAccessType.Write) || ComponentStructure.IsInSubtree(targetParent, component)))
                return false;
            if (targetParent != null && component.Parent == targetParent)
                return true;
            if (targetParent == null && component.Parent == null && factory.ComponentRecord.Contains(component))
                return true;

            var oldParent = ComponentManagement.Detach(component, true);

            if (targetParent == null)
                factory.ComponentRecord.Add(component);
            else
            {
                var slotBase = ComponentUtils.SplitExtensionSlot(component.CurrentSlot).Item1;
                if (string.IsNullOrEmpty(slotBase))
                    slotBase = ComponentUtils.SLOT_UNDEFINED;
                int extension = 0;
                string slot = ComponentUtils.CombineSlot(slotBase, extension.ToString());
                while (targetParent.ContainedComponents.ContainsKey(slot))
                {
                    extension++;
                    slot = ComponentUtils.CombineSlot(slotBase, extension.ToString());
                }
                targetParent.ContainedComponents.Add(slot, component);
                targetParent.AccessLocal.RecordWriteAccess(user.Role);
            }
            ComponentCalculations.UnbindParametersOutsideOfSubtrees(oldParent);
            component.AccessLocal.RecordWriteAccess(user.Role);
            return true;
        }

        /// <summary>
        /// Removes a component (root or sub-component) with its subtree from the factory
        /// </summary>
        /// <param name="deleteComponent">True when the component is deleted: references to it lose their target, its own
        /// references and mappings are released, calculations of its parents stop using its parameters</param>
        /// <param name="releaseAssets">True to release the assets of the subtree in the asset manager</param>
        /// <returns>False when the component is not part of the factory</returns>
        public static bool RemoveComponent(FactoryType factory, ComponentType component, bool deleteComponent, bool releaseAssets)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            if (component == null) throw new ArgumentNullException(nameof(component));

            if (component.Parent == null && !factory.ComponentRecord.Contains(component))
                return false;

            if (deleteComponent)
                ComponentManagement.PrepareDeletion(component);
            else if (releaseAssets)
                foreach (var c in ComponentStructure.GetSubtree(component).ToList())
                    foreach (var asset in c.ReferencedAssets.ToList())
                        ComponentMapping.RemoveAsset(c, asset);

            ComponentCalculations.UnbindParametersOutsideOfSubtrees(ComponentManagement.Detach(component, true));
            return true;
        }

        #endregion

        #region Networks

        /// <summary>
        /// Removes a network from the factory; components placed in it lose those instances
        /// </summary>
        /// <returns>False when the network is not in the factory</returns>
        public static bool RemoveOneNetwork(FactoryType factory, FlowNetwork network)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            if (network == null) throw new ArgumentNullException(nameof(network));
            if (!factory.NetworkRecord.Contains(network))
                return false;

            network.ClearNestedContent();

            factory.NetworkRecord.Remove(network);
            return true;
        }

        /// <summary>
        /// Adds a copy of a network (with new ids) to the factory
        /// </summary>
        public static FlowNetwork CopyNetwork(FactoryType factory, FlowNetwork network)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            if (network == null) throw new ArgumentNullException(nameof(network));

            var copy = new FlowNetwork(network);
            factory.NetworkRecord.Add(copy);
            return copy;
        }

        #endregion
    }
}
