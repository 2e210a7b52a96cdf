using GeometryViewer.Algorithms.Generation;
using GeometryViewer.Model.Geometry;
using System;
using System.Collections.Generic;

namespace GeometryViewer.Model.OffsetSurface
{
    /// <summary>
    /// The offset surfaces of all faces of a model, two per face (NEG and POS side). They are kept up to date by
    /// <see cref="Generator"/> whenever the geometry changes.
    /// </summary>
    public class OffsetModel
    {
        public GeometryModelData Model { get; }

        /// <summary>
        /// The offset surfaces by face and side
        /// </summary>
        public Dictionary<(Face, GeometricOrientation), OffsetFace> Faces { get; } = new Dictionary<(Face, GeometricOrientation), OffsetFace>();

        /// <summary>
        /// Computes the offset surfaces
        /// </summary>
        public OffsetSurfaceGenerator Generator { get; }

        public OffsetModel(GeometryModelData model)
        {
            this.Model = model ?? throw new ArgumentNullException(nameof(model));
            this.Generator = new OffsetSurfaceGenerator(this);
        }
    }
}
