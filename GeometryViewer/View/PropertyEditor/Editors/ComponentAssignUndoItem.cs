using GeometryViewer.Model.Geometry;
using SIMULTAN.DataExchange;
using System.Collections.Generic;
using SimComponent = ParameterStructure.Component.Component;

namespace GeometryViewer.View.PropertyEditor.Editors
{
    /// <summary>
    /// Undo step that associates one component with geometries. The components associated with the geometries
    /// before are released, undo restores them.
    /// </summary>
    public class ComponentAssignUndoItem : ComponentUnassignUndoItem
    {
        private List<BaseGeometry> geometries;
        private SimComponent component;

        /// <summary>
        /// Creates a new undo step
        /// </summary>
        /// <param name="geometries">The geometries the component is associated with</param>
        /// <param name="previousAssociations">The components that are associated with each geometry before the step
        /// (and released by it)</param>
        /// <param name="exchange">The exchange that holds the associations</param>
        public ComponentAssignUndoItem(List<BaseGeometry> geometries, SimComponent component,
            Dictionary<BaseGeometry, List<SimComponent>> previousAssociations, IComponentGeometryExchange exchange)
            : base(previousAssociations, exchange)
        {
            this.geometries = new List<BaseGeometry>(geometries);
            this.component = component;
        }

        /// <summary>
        /// Releases the previous components and associates the component with all geometries
        /// </summary>
        public override void Redo()
        {
            base.Redo();
            foreach (var geometry in this.geometries)
                this.Exchange.Associate(this.component, geometry);
        }

        /// <summary>
        /// Releases the component and associates the previous components again
        /// </summary>
        public override void Undo()
        {
            foreach (var geometry in this.geometries)
                this.Exchange.Disassociate(this.component, geometry);
            base.Undo();
        }
    }
}
