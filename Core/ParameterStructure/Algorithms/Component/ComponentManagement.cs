using ParameterStructure.Component;
using ParameterStructure.Referencing;
using ParameterStructure.Users;
using System;
using System.Linq;
using ComponentType = ParameterStructure.Component.Component;

namespace ParameterStructure.Algorithms.Component
{
    /// <summary>
    /// Changes of the structure of components: sub-component slots, sub-components and references. Every change needs
    /// write access of the given role on the changed component and records the write access of that role.
    /// </summary>
    public static class ComponentManagement
    {
        #region Sub-components

        /// <summary>
        /// Adds an empty slot (a placeholder) for a sub-component
        /// </summary>
        /// <param name="parent">The component that gets the slot</param>
        /// <param name="slot">The full slot</param>
        /// <param name="role">The role of the user</param>
        /// <returns>False when the role may not write the parent or the slot exists already</returns>
        public static bool AddSubComponentSlot(ComponentType parent, string slot, ComponentManagerType role)
        {
            if (parent == null) throw new ArgumentNullException(nameof(parent));
            if (string.IsNullOrEmpty(slot)) throw new ArgumentException("The slot may not be empty", nameof(slot));

            if (!parent.HasAccess(role, ComponentAccessType.Write) || parent.ContainedComponents.ContainsKey(slot))
                return false;

            parent.ContainedComponents.Add(slot, null);
            parent.AccessLocal.RecordWriteAccess(role);
            return true;
        }

        /// <summary>
        /// Places a component in a slot of the parent. The slot is created when it does not exist; an occupied slot is not
        /// changed. The component leaves its former place (root list or former parent, whose slot is removed).
        /// </summary>
        /// <param name="parent">The new parent</param>
        /// <param name="slot">The full slot</param>
        /// <param name="subComponent">The component to place</param>
        /// <param name="role">The role of the user</param>
        /// <returns>False when the role may not write the parent, the slot is occupied, or the component would contain itself</returns>
        public static bool AddSubComponent(ComponentType parent, string slot, ComponentType subComponent, ComponentManagerType role)
        {
            if (parent == null) throw new ArgumentNullException(nameof(parent));
            if (subComponent == null) throw new ArgumentNullException(nameof(subComponent));
            if (string.IsNullOrEmpty(slot)) throw new ArgumentException("The slot may not be empty", nameof(slot));

            if (!parent.HasAccess(role, ComponentAccessType.Write))
                return false;
            if (parent == subComponent || ComponentStructure.IsDirectOrIndirectChildOf(parent, subComponent))
                return false;
            if (parent.ContainedComponents.TryGetValue(slot, out var occupant) && occupant != null)
                return false;

            var oldParent = Detach(subComponent, true);

            parent.ContainedComponents[slot] = subComponent;
            ComponentCalculations.UnbindParametersOutsideOfSubtrees(oldParent);
            parent.AccessLocal.RecordWriteAccess(role);
            return true;
        }

        /// <summary>
        /// Removes a sub-component from its parent
        /// </summary>
        /// <param name="subComponent">The component to remove</param>
        /// <param name="removeSlot">True to remove the slot as well, false to leave an empty slot</param>
        /// <param name="role">The role of the user</param>
        /// <param name="addToRoot">True to make the removed component a root component of the factory</param>
        /// <param name="deleteComponent">True when the component is deleted: <see cref="ComponentType.IsBeingDeleted"/> is raised
        /// for its subtree (references to it lose their target), its own references, mappings and assets are released and
        /// calculations outside of it no longer use its parameters</param>
        /// <returns>False when the role may not write the parent or the component is not a sub-component of it</returns>
        public static bool RemoveSubComponent(ComponentType parent, ComponentType subComponent, bool removeSlot, ComponentManagerType role,
            bool addToRoot, bool deleteComponent)
        {
            if (parent == null) throw new ArgumentNullException(nameof(parent));
            if (subComponent == null) throw new ArgumentNullException(nameof(subComponent));

            if (!parent.HasAccess(role, ComponentAccessType.Write))
                return false;
            var entry = parent.ContainedComponents.FirstOrDefault(x => x.Value == subComponent);
            if (entry.Value == null)
                return false;

            if (deleteComponent)
                PrepareDeletion(subComponent);

            if (removeSlot)
                parent.ContainedComponents.Remove(entry.Key);
            else
                parent.ContainedComponents[entry.Key] = null;

            if (!deleteComponent)
                ComponentCalculations.UnbindParametersOutsideOfSubtrees(parent);

            if (addToRoot && !deleteComponent && parent.Factory != null)
                parent.Factory.ComponentRecord.Add(subComponent);

            parent.AccessLocal.RecordWriteAccess(role);
            return true;
        }

        /// <summary>
        /// Renames a slot of the parent; a component in it moves with the slot (its <see cref="ComponentType.CurrentSlot"/>
        /// changes).
        /// </summary>
        /// <param name="oldSlot">The current full slot</param>
        /// <param name="newSlot">The new full slot</param>
        /// <param name="role">The role of the user</param>
        /// <returns>False when the role may not write the parent, the old slot does not exist or the new one does</returns>
        public static bool RenameSubComponentSlot_Level0(ComponentType parent, string oldSlot, string newSlot, ComponentManagerType role)
        {
            if (parent == null) throw new ArgumentNullException(nameof(parent));
            if (string.IsNullOrEmpty(newSlot)) throw new ArgumentException("The slot may not be empty", nameof(newSlot));

            if (oldSlot == newSlot)
                return true;
            if (!parent.HasAccess(role, ComponentAccessType.Write))
                return false;
            if (oldSlot == null || !parent.ContainedComponents.TryGetValue(oldSlot, out var component) || parent.ContainedComponents.ContainsKey(newSlot))
                return false;

            parent.ContainedComponents.Remove(oldSlot);
            parent.ContainedComponents.Add(newSlot, component);
            parent.AccessLocal.RecordWriteAccess(role);
            return true;
        }

        /// <summary>
        /// Returns true when the user has the requested rights on the component and on all components below it
        /// </summary>
        public static bool HasAccessOnSubtree(ComponentType component, User user, ComponentAccessType access)
        {
            return ComponentStructure.GetSubtree(component).All(x => x.HasAccess(user, access));
        }

        #endregion

        #region References

        /// <summary>
        /// Adds an empty reference slot
        /// </summary>
        /// <param name="component">The referencing component</param>
        /// <param name="slot">The slot of the reference</param>
        /// <param name="role">The role of the user</param>
        /// <returns>False when the role may not write the component or the slot is used already</returns>
        public static bool AddReferencedComponentSlot(ComponentType component, Slot slot, ComponentManagerType role)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));

            if (!component.HasAccess(role, ComponentAccessType.Write) || component.ReferencedComponents.Any(x => x.ReferenceFunction == slot))
                return false;

            component.ReferencedComponents.Add(new ComponentReference(component, slot));
            component.AccessLocal.RecordWriteAccess(role);
            return true;
        }

        /// <summary>
        /// Makes the reference in the slot point to the target. An empty slot is filled, a missing slot is created; a slot
        /// that points to another component is redirected.
        /// </summary>
        /// <param name="component">The referencing component</param>
        /// <param name="slot">The slot of the reference</param>
        /// <param name="target">The referenced component</param>
        /// <param name="role">The role of the user</param>
        /// <returns>False when the role may not write the component or the component would reference itself</returns>
        public static bool AddReferencedComponent(ComponentType component, Slot slot, ComponentType target, ComponentManagerType role)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (target == null) throw new ArgumentNullException(nameof(target));

            if (!component.HasAccess(role, ComponentAccessType.Write) || component == target)
                return false;

            var reference = component.ReferencedComponents.FirstOrDefault(x => x.ReferenceFunction == slot);
            if (reference == null)
                component.ReferencedComponents.Add(new ComponentReference(component, target, slot));
            else
                reference.Reference = target;

            component.AccessLocal.RecordWriteAccess(role);
            return true;
        }

        /// <summary>
        /// Removes the target of the reference in the slot
        /// </summary>
        /// <param name="component">The referencing component</param>
        /// <param name="slot">The slot of the reference</param>
        /// <param name="removeSlot">True to remove the slot too, false to keep an empty reference slot</param>
        /// <param name="role">The role of the user</param>
        /// <returns>False when the role may not write the component or there is no reference in the slot</returns>
        public static bool RemoveReferencedComponent_Level0(ComponentType component, Slot slot, bool removeSlot, ComponentManagerType role)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));

            if (!component.HasAccess(role, ComponentAccessType.Write))
                return false;
            var reference = component.ReferencedComponents.FirstOrDefault(x => x.ReferenceFunction == slot);
            if (reference == null)
                return false;

            RemoveReference(component, reference, removeSlot);
            component.AccessLocal.RecordWriteAccess(role);
            return true;
        }

        /// <summary>
        /// Removes all references of the component to the target
        /// </summary>
        /// <param name="component">The referencing component</param>
        /// <param name="target">The referenced component</param>
        /// <param name="removeSlot">True to remove the slots too, false to keep empty reference slots</param>
        /// <param name="role">The role of the user</param>
        /// <returns>False when the role may not write the component or it does not reference the target</returns>
        public static bool RemoveReferencedComponent_Level0(ComponentType component, ComponentType target, bool removeSlot, ComponentManagerType role)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (target == null) throw new ArgumentNullException(nameof(target));

            if (!component.HasAccess(role, ComponentAccessType.Write))
                return false;
            var references = component.ReferencedComponents.Where(x => x.Reference == target).ToList();
            if (references.Count == 0)
                return false;

            foreach (var reference in references)
                RemoveReference(component, reference, removeSlot);
            component.AccessLocal.RecordWriteAccess(role);
            return true;
        }

        private static void RemoveReference(ComponentType component, ComponentReference reference, bool removeSlot)
        {
            reference.Reference = null;
            if (removeSlot)
                component.ReferencedComponents.Remove(reference);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Takes the component out of its current place: the root list of its factory or the slot of its parent
        /// </summary>
        /// <param name="removeSlot">True to remove the slot of the former parent, false to leave it empty</param>
        /// <returns>The former parent; the caller unbinds its calculations once the component is in its new place</returns>
        internal static ComponentType Detach(ComponentType component, bool removeSlot)
        {
            var parent = component.Parent;
            if (parent != null)
            {
                var key = parent.ContainedComponents.FirstOrDefault(x => x.Value == component).Key;
                if (key != null)
                {
                    if (removeSlot)
                        parent.ContainedComponents.Remove(key);
                    else
                        parent.ContainedComponents[key] = null;
                }
            }
            else if (component.Factory != null)
                component.Factory.ComponentRecord.Remove(component);
            return parent;
        }

        /// <summary>
        /// Everything that has to happen before a component leaves the model for good: deletion is announced (references to
        /// the subtree lose their target), references from the subtree and mappings are released, assets are freed, and
        /// calculations of the parents stop using parameters of the subtree.
        /// </summary>
        internal static void PrepareDeletion(ComponentType component)
        {
            var subtree = ComponentStructure.GetSubtree(component).ToList();
            var parameters = subtree.SelectMany(x => x.ContainedParameters.Values).Where(x => x != null).ToList();

            for (var ancestor = component.Parent; ancestor != null; ancestor = ancestor.Parent)
                foreach (var calc in ancestor.ContainedCalculations)
                    ComponentCalculations.UnbindParameters(calc, parameters);

            component.NotifyIsBeingDeleted();

            foreach (var c in subtree)
            {
                foreach (var reference in c.ReferencedComponents.ToList())
                    reference.Reference = null;
                foreach (var mapping in c.CalculatorMappings.ToList())
                    ComponentMapping.RemoveMapping(c, mapping);
                foreach (var user in c.MappedToBy.ToList())
                    foreach (var mapping in user.CalculatorMappings.Where(x => x.Calculator == c).ToList())
                        ComponentMapping.RemoveMapping(user, mapping);
                foreach (var asset in c.ReferencedAssets.ToList())
                    ComponentMapping.RemoveAsset(c, asset);
            }
        }

        #endregion
    }
}
