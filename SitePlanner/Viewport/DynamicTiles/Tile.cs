/*
 * Bundles one tile's schema info with its image and elevation data, all fixed at construction.
 * BoundingPoints is the only member that can be reassigned, and the constructor leaves it unset.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using BruTile;
using SIMULTAN.Util.ElevationProvider;
using SharpDX;

namespace SitePlanner.Viewport.DynamicTiles
{
    public class Tile
    {
        public TileInfo TileInfo { get; }
        public System.Drawing.Image Image { get; }
        public ElevationTile ElevationTile { get; }
        public IList<Point3D> BoundingPoints { get; set; }

        public Tile(TileInfo info, System.Drawing.Image image, ElevationTile elevationTile)
        {
            TileInfo = info;
            Image = image;
            ElevationTile = elevationTile;
        }
    }
}
