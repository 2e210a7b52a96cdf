namespace SIMULTAN.Util.ElevationProvider
{
    /// <summary>
    /// Provides the terrain heights of whole map areas as <see cref="ElevationTile"/>s, e.g. for the site planner's map.
    /// Plugins mark their implementations with <see cref="BulkElevationProviderAttribute"/>; they need a public
    /// parameterless constructor. Maps refer to their provider by the name of its type.
    /// </summary>
    public interface IBulkElevationProvider
    {
        /// <summary>
        /// The name shown to the user
        /// </summary>
        string GetDisplayName();
    }
}
