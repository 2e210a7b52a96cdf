namespace GeometryViewer.Algorithms.Generation
{
    /// <summary>
    /// How the <see cref="OffsetSurfaceGenerator"/> computes offset surfaces
    /// </summary>
    public enum OffsetAlgorithm
    {
        /// <summary>
        /// The default: every offset corner is cut against the offset surfaces of all neighboring faces
        /// </summary>
        Uninitialized,
        /// <summary>
        /// Full computation, used when a model is loaded from a simgeo file
        /// </summary>
        Simgeo,
        /// <summary>
        /// Full computation, used when a linked model (e.g. a network drawn as polylines) is loaded
        /// </summary>
        FromPolyline,
        /// <summary>
        /// Quick computation while vertices are being moved: each face is only moved along its normal. The full computation follows
        /// when the algorithm is set back to a full one.
        /// </summary>
        Interpolate,
        /// <summary>
        /// Quick computation while geometry is being rotated (same as <see cref="Interpolate"/>)
        /// </summary>
        FromPlane,
        /// <summary>
        /// Quick computation for newly extruded geometry (same as <see cref="Interpolate"/>)
        /// </summary>
        OnlyBoundaryVertices,
        /// <summary>
        /// No offset: the offset surfaces lie on the faces until a full computation follows
        /// </summary>
        NoOffset,
    }
}
