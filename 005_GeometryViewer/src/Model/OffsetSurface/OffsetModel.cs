using GeometryViewer.Algorithms.Generation;
using GeometryViewer.Model.Geometry;
using System;
using System.Collections.Generic;

namespace GeometryViewer.Model.OffsetSurface
{
    /// <summary>
    /// Handler for <see cref="OffsetModel.OffsetSurfaceChanged"/>
    /// </summary>
    /// <param name="sender">The offset model</param>
    /// <param name="modifiedFaces">The faces whose offset surfaces have changed (null: all)</param>
    public delegate void OffsetSurfaceChangedEventHandler(object sender, IEnumerable<Face> modifiedFaces);

    /// <summary>
    /// The offset surfaces of all faces of a model, two per face (NEG and POS side). They are kept up to date by
    /// <see cref="Generator"/> whenever the geometry changes.
    /// </summary>
    public class OffsetModel
    {
        /// <summary>
        /// The model
        /// </summary>
        public GeometryModelData Model { get; }

        /// <summary>
        /// The offset surfaces by face and side
        /// </summary>
        public Dictionary<(Face, GeometricOrientation), OffsetFace> Faces { get; } = new Dictionary<(Face, GeometricOrientation), OffsetFace>();

        /// <summary>
        /// Computes the offset surfaces
        /// </summary>
        public OffsetSurfaceGenerator Generator { get; }

        /// <summary>
        /// Raised when offset surfaces have been recomputed
        /// </summary>
        public event OffsetSurfaceChangedEventHandler OffsetSurfaceChanged;

        /// <summary>
        /// Creates the offset model of a geometry model
        /// </summary>
        /// <param name="model">The model</param>
        public OffsetModel(GeometryModelData model)
        {
            this.Model = model ?? throw new ArgumentNullException(nameof(model));
            this.Generator = new OffsetSurfaceGenerator(this);
        }

        internal void OnOffsetSurfaceChanged(IEnumerable<Face> modifiedFaces)
        {
            OffsetSurfaceChanged?.Invoke(this, modifiedFaces);
        }
    }
}
