namespace SIMULTAN.Util.ElevationProvider
{
    /// <summary>
    /// Tells the terrain height at points given in WGS84 coordinates.
    /// Plugins mark their implementations with <see cref="ElevationProviderAttribute"/>; they need a public parameterless constructor.
    /// </summary>
    public interface IElevationProvider
    {
        /// <summary>
        /// The name shown to the user
        /// </summary>
        string GetDisplayName();

        /// <summary>
        /// Returns the level of detail whose grid cells are at most the given size
        /// </summary>
        /// <param name="gridCellSize">Size of a grid cell in meters</param>
        /// <returns>The level of detail to pass to <see cref="GetElevationAtPoint"/></returns>
        int GetZoomLevelForGridCellSize(double gridCellSize);

        /// <summary>
        /// Returns the terrain height at a point
        /// </summary>
        /// <param name="longitude">Longitude in degrees (-180 to 180)</param>
        /// <param name="latitude">Latitude in degrees (-90 to 90)</param>
        /// <param name="levelOfDetail">The level of detail, see <see cref="GetZoomLevelForGridCellSize"/></param>
        /// <returns>The height in meters above sea level</returns>
        /// <exception cref="ElevationNotFoundException">When the provider has no height for the point</exception>
        double GetElevationAtPoint(double longitude, double latitude, int levelOfDetail);
    }
}
