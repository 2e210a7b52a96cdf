using System;

namespace SIMULTAN.Util.ElevationProvider
{
    /// <summary>
    /// The terrain heights of one map tile on a regular grid
    /// </summary>
    public class ElevationTile
    {
        /// <summary>
        /// The heights in meters, indexed [row, column]
        /// </summary>
        public double[,] Heights { get; }

        /// <summary>
        /// Creates a tile
        /// </summary>
        /// <param name="heights">The heights in meters, indexed [row, column]</param>
        public ElevationTile(double[,] heights)
        {
            if (heights == null)
                throw new ArgumentNullException(nameof(heights));
            this.Heights = heights;
        }
    }
}
