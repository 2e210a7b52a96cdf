using ParameterStructure.Component;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ComponentType = ParameterStructure.Component.Component;

namespace ParameterStructure.Mapping
{
    /// <summary>
    /// A node in the structure of a component: the component and its sub-components down to a number of levels.
    /// Two trees have the same structure when their roots sit in the same slot (without extension) and their children
    /// can be paired so that each pair has the same structure, in any order.
    /// </summary>
    public class StructureNode
    {
        /// <summary>
        /// The local id of the component
        /// </summary>
        public long IDAsLong { get; }
        /// <summary>
        /// The name of the component
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// The slot of the component without its extension
        /// </summary>
        public string SlotBase { get; }
        /// <summary>
        /// True when the component has rules of the tool the tree was built for
        /// </summary>
        public bool HasToolRules { get; }
        /// <summary>
        /// The level of the node (the level the tree was started with for the root)
        /// </summary>
        public int Level { get; }
        /// <summary>
        /// The node above this one, null for the root
        /// </summary>
        public StructureNode Parent { get; }
        /// <summary>
        /// The nodes of the sub-components
        /// </summary>
        public List<StructureNode> Children { get; } = new List<StructureNode>();

        private string signature;

        private StructureNode(ComponentType component, int level, StructureNode parent, string toolName)
        {
            this.IDAsLong = component.ID.LocalId;
            this.Name = component.Name;
            this.SlotBase = ComponentUtils.SplitExtensionSlot(component.CurrentSlot).Item1;
            this.HasToolRules = toolName != null && component.MappingsPerExcelTool.ContainsKey(toolName);
            this.Level = level;
            this.Parent = parent;
        }

        /// <summary>
        /// Builds the tree of a component and its sub-components
        /// </summary>
        /// <param name="component">The component at the root</param>
        /// <param name="startLevel">The level of the root</param>
        /// <param name="maxLevels">The level of the deepest nodes</param>
        /// <param name="parent">The node above the root</param>
        /// <param name="toolName">The Excel tool whose rules the nodes record (<see cref="HasToolRules"/>)</param>
        /// <returns>The root node, null when <paramref name="component"/> is null</returns>
        public static StructureNode CreateFromFlattened(ComponentType component, int startLevel, int maxLevels, StructureNode parent, string toolName)
        {
            if (component == null)
                return null;

            var node = new StructureNode(component, startLevel, parent, toolName);
            if (startLevel < maxLevels)
            {
                foreach (var sub in component.ContainedComponents.Values)
                {
                    var child = CreateFromFlattened(sub, startLevel + 1, maxLevels, node, toolName);
                    if (child != null)
                        node.Children.Add(child);
                }
            }
            return node;
        }

        /// <summary>
        /// Finds all nodes of the candidate trees (at any depth) that have the same structure as the pattern
        /// </summary>
        /// <param name="pattern">The tree to look for</param>
        /// <param name="candidates">The trees to search</param>
        /// <returns>The matching nodes, in depth-first order</returns>
        public static List<StructureNode> FindStructureMatchFor(StructureNode pattern, List<StructureNode> candidates)
        {
            var result = new List<StructureNode>();
            if (pattern == null || candidates == null)
                return result;

            var stack = new Stack<StructureNode>(candidates.Where(x => x != null).Reverse());
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.GetSignature() == pattern.GetSignature())
                    result.Add(node);
                for (int i = node.Children.Count - 1; i >= 0; i--)
                    stack.Push(node.Children[i]);
            }
            return result;
        }

        /// <summary>
        /// A text that is equal for two trees exactly when they have the same structure: the slot (length-prefixed)
        /// followed by the sorted signatures of the children
        /// </summary>
        private string GetSignature()
        {
            if (this.signature == null)
                this.signature = this.SlotBase.Length.ToString(CultureInfo.InvariantCulture) + ":" + this.SlotBase +
                    "(" + string.Concat(this.Children.Select(x => x.GetSignature()).OrderBy(x => x, StringComparer.Ordinal)) + ")";
            return this.signature;
        }
    }
}
