using GeometryViewer.Controls;
using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;

namespace GeometryViewer.View.PropertyEditor
{
    /// <summary>
    /// The parent of a geometry in the property editor (edited by the <see cref="ParentGeometryEditor"/>)
    /// </summary>
    public class ParentPropertyVM : IParentGeometryEditorItem
    {
        private BaseGeometry owner;

        /// <summary>
        /// The current parent of the geometry, or null
        /// </summary>
        public GeometryReference Parent => this.owner.Parent;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="owner">The geometry whose parent is shown</param>
        public ParentPropertyVM(BaseGeometry owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Creates the undo item that removes the parent. The parent changes when the item is executed
        /// </summary>
        public IUndoItem Unparent()
        {
            return new PropertyUndoItem(this.owner, nameof(BaseGeometry.Parent), null);
        }
    }
}
