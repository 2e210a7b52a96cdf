namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Chooses which points a transform moves.
    /// </summary>
    public enum GeometryTransformRange
    {
        /// <summary>
        /// All points will be transformed
        /// </summary>
        All,

        /// <summary>
        /// Only actual geometry will be transformed (No offset proxies)
        /// </summary>
        NoProxy
    }
}
