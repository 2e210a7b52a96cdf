using GeometryViewer.Model.Geometry;
using System;
using System.Collections.Generic;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Event args used when an extrude operation has finished
    /// </summary>
    public class ExtrudeFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Set to true, to register an undo item
        /// </summary>
        public bool RegisterUndo { get; set; }

        /// <summary>
        /// True, if the operation was committed, else the operation was aborted
        /// </summary>
        public bool IsCommitted { get; private set; }

        /// <summary>
        /// The geometry created by the extrusion
        /// </summary>
        public List<BaseGeometry> ExtrudedGeometry { get; private set; }

        /// <summary>
        /// The geometry, where the snap occurred
        /// </summary>
        public BaseGeometry SnapGeometry { get; private set; }

        /// <summary>
        /// Set to true, to invoke geometry model operation finished, default: true
        /// </summary>
        public bool InvokeOperationFinished { get; set; }

        /// <summary>
        /// Creates a new ExtrudeFinishedEventArgs instance
        /// </summary>
        /// <param name="isCommitted">True, if the operation is committed</param>
        /// <param name="extrudedGeometry">The extruded geometry</param>
        /// <param name="snapGeometry">The snap geometry</param>
        public ExtrudeFinishedEventArgs(bool isCommitted, List<BaseGeometry> extrudedGeometry, BaseGeometry snapGeometry = null)
        {
            // RegisterUndo stays false unless a handler sets it, so no undo item is requested by
            // default.
            IsCommitted = isCommitted;
            ExtrudedGeometry = extrudedGeometry;
            SnapGeometry = snapGeometry;
            // Defaults to true so the operation finished notification is raised unless a handler
            // clears this flag.
            InvokeOperationFinished = true;
        }
    }
}
