using GeometryViewer.Model.Geometry;
using SIMULTAN.DataExchange;
using SIMULTAN.Util.UndoRedo;
using System.Collections.Generic;
using SimComponent = ParameterStructure.Component.Component;

namespace GeometryViewer.View.PropertyEditor.Editors
{
    /// <summary>
    /// Undo step that releases components from geometries
    /// </summary>
    public class ComponentUnassignUndoItem : IUndoItem
    {
        private Dictionary<BaseGeometry, List<SimComponent>> associations;
        /// <summary>
        /// The exchange that holds the associations
        /// </summary>
        protected IComponentGeometryExchange Exchange { get; }

        /// <summary>
        /// Creates a new undo step
        /// </summary>
        /// <param name="associations">The components to release, per geometry</param>
        public ComponentUnassignUndoItem(Dictionary<BaseGeometry, List<SimComponent>> associations, IComponentGeometryExchange exchange)
        {
            this.associations = associations;
            this.Exchange = exchange;
        }

        /// <summary>
        /// Releases the components
        /// </summary>
        public UndoExecutionResult Execute()
        {
            this.Redo();
            return UndoExecutionResult.Success;
        }

        /// <summary>
        /// Releases the components
        /// </summary>
        public virtual void Redo()
        {
            foreach (var entry in this.associations)
                foreach (var component in entry.Value)
                    this.Exchange.Disassociate(component, entry.Key);
        }

        /// <summary>
        /// Associates the components again
        /// </summary>
        public virtual void Undo()
        {
            foreach (var entry in this.associations)
                foreach (var component in entry.Value)
                    this.Exchange.Associate(component, entry.Key);
        }
    }
}
