using System.Collections.Generic;
using System.Linq;
using ComponentType = ParameterStructure.Component.Component;

namespace ParameterStructure.Algorithms.Component
{
    /// <summary>
    /// Queries on the component tree
    /// </summary>
    public static class ComponentStructure
    {
        /// <summary>
        /// Returns true when <paramref name="component"/> lies below <paramref name="potentialParent"/> (at any depth).
        /// A component is not its own child.
        /// </summary>
        /// <param name="component">The component to test</param>
        /// <param name="potentialParent">The possible ancestor</param>
        public static bool IsDirectOrIndirectChildOf(ComponentType component, ComponentType potentialParent)
        {
            if (component == null || potentialParent == null)
                return false;
            for (var current = component.Parent; current != null; current = current.Parent)
                if (current == potentialParent)
                    return true;
            return false;
        }

        /// <summary>
        /// Returns true when <paramref name="component"/> is <paramref name="root"/> or lies below it
        /// </summary>
        public static bool IsInSubtree(ComponentType component, ComponentType root)
        {
            return component != null && (component == root || IsDirectOrIndirectChildOf(component, root));
        }

        /// <summary>
        /// Returns the component and all components below it (depth first, parents before children)
        /// </summary>
        /// <param name="component">The root of the subtree</param>
        public static IEnumerable<ComponentType> GetSubtree(ComponentType component)
        {
            if (component == null)
                yield break;
            yield return component;
            foreach (var child in component.ContainedComponents.Values.Where(x => x != null).ToList())
                foreach (var sub in GetSubtree(child))
                    yield return sub;
        }

        /// <summary>
        /// Returns the top-most parent of the component (the component itself when it is a root component)
        /// </summary>
        public static ComponentType GetRoot(ComponentType component)
        {
            var current = component;
            while (current?.Parent != null)
                current = current.Parent;
            return current;
        }

        /// <summary>
        /// Returns the components from the root down to the component (both included)
        /// </summary>
        public static List<ComponentType> GetPathFromRoot(ComponentType component)
        {
            var path = new List<ComponentType>();
            for (var current = component; current != null; current = current.Parent)
                path.Insert(0, current);
            return path;
        }
    }
}
