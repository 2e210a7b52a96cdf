using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;
using System;

namespace GeometryViewer.Util.UndoRedo
{
    /// <summary>
    /// Undo step for removing a hole from a face
    /// </summary>
    public class HoleRemoveUndoItem : IUndoItem
    {
        private readonly Face face;
        private readonly EdgeLoop hole;
        private int index;

        /// <summary>
        /// Creates a new instance. The hole may already have been removed from the face.
        /// </summary>
        public HoleRemoveUndoItem(Face face, EdgeLoop hole)
        {
            this.face = face ?? throw new ArgumentNullException(nameof(face));
            this.hole = hole ?? throw new ArgumentNullException(nameof(hole));
            this.index = face.Holes.IndexOf(hole);
        }

        /// <summary>
        /// Removes the hole when the face still has it
        /// </summary>
        public UndoExecutionResult Execute()
        {
            if (!face.Holes.Contains(hole))
                return UndoExecutionResult.NotExecuted;
            Redo();
            return UndoExecutionResult.Success;
        }

        /// <summary>
        /// Gives the hole back to the face
        /// </summary>
        public void Undo()
        {
            if (face.Holes.Contains(hole))
                return;
            if (index >= 0 && index <= face.Holes.Count)
                face.Holes.Insert(index, hole);
            else
                face.Holes.Add(hole);
        }

        /// <summary>
        /// Removes the hole again
        /// </summary>
        public void Redo()
        {
            var i = face.Holes.IndexOf(hole);
            if (i >= 0)
            {
                index = i;
                face.Holes.RemoveAt(i);
            }
        }
    }
}
