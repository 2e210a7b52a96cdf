using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;

namespace GeometryViewer.Controls
{
    /// <summary>
    /// Items whose geometry parent can be cleared through an undoable action. Unparent only builds
    /// the undo item; the parent changes when that item is executed.
    /// </summary>
    public interface IParentGeometryEditorItem
    {
        /// <summary>
        /// The current parent of this item.
        /// </summary>
        GeometryReference Parent { get; }

        /// <summary>
        /// Creates an <see cref="IUndoItem"/> to the set the parent to '<i>null</i>'.
        /// This action will trigger <see cref="IParentGeometryEditorItem.Parent"/> to report the new value.
        /// </summary>
        IUndoItem Unparent();
    }
}
