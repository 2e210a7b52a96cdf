using GeometryViewer.Model.Geometry;
using SIMULTAN.DataExchange;
using SIMULTAN.Util.UndoRedo;
using System.Collections.Generic;
using SimComponent = ParameterStructure.Component.Component;

namespace GeometryViewer.View.PropertyEditor.Editors
{
    /// <summary>
    /// Undo step that associates one component with geometries. The components associated with the geometries
    /// before are released, undo restores them.
    /// </summary>
    public class ComponentAssignUndoItem : IUndoItem
    {
        private List<BaseGeometry> geometries;
        private SimComponent component;
        private Dictionary<BaseGeometry, List<SimComponent>> previousAssociations;
        private IComponentGeometryExchange exchange;

        /// <summary>
        /// Creates a new undo step
        /// </summary>
        /// <param name="geometries">The geometries the component is associated with</param>
        /// <param name="component">The component</param>
        /// <param name="previousAssociations">The components that are associated with each geometry before the step
        /// (and released by it)</param>
        /// <param name="exchange">The exchange that holds the associations</param>
        public ComponentAssignUndoItem(List<BaseGeometry> geometries, SimComponent component,
            Dictionary<BaseGeometry, List<SimComponent>> previousAssociations, IComponentGeometryExchange exchange)
        {
            this.geometries = new List<BaseGeometry>(geometries);
            this.component = component;
            this.previousAssociations = previousAssociations;
            this.exchange = exchange;
        }

        /// <summary>
        /// Associates the component
        /// </summary>
        public UndoExecutionResult Execute()
        {
            this.Redo();
            return UndoExecutionResult.Success;
        }

        /// <summary>
        /// Releases the previous components and associates the component with all geometries
        /// </summary>
        public void Redo()
        {
            foreach (var geometry in this.geometries)
            {
                if (this.previousAssociations.TryGetValue(geometry, out var previous))
                {
                    foreach (var oldComponent in previous)
                        this.exchange.Disassociate(oldComponent, geometry);
                }
                this.exchange.Associate(this.component, geometry);
            }
        }

        /// <summary>
        /// Releases the component and associates the previous components again
        /// </summary>
        public void Undo()
        {
            foreach (var geometry in this.geometries)
            {
                this.exchange.Disassociate(this.component, geometry);
                if (this.previousAssociations.TryGetValue(geometry, out var previous))
                {
                    foreach (var oldComponent in previous)
                        this.exchange.Associate(oldComponent, geometry);
                }
            }
        }
    }
}
