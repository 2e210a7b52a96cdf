// Stand-in for the outside library BruTile: a rectangle in map coordinates.
namespace BruTile
{
    /// <summary>
    /// An axis-aligned rectangle in the map's coordinates (e.g. spherical Mercator metres).
    /// </summary>
    public struct Extent
    {
        public Extent(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }

        public double Width { get { return MaxX - MinX; } }
        public double Height { get { return MaxY - MinY; } }
        public double CenterX { get { return (MinX + MaxX) / 2.0; } }
        public double CenterY { get { return (MinY + MaxY) / 2.0; } }

        /// <summary>
        /// True when the two rectangles overlap (touching edges do not count).
        /// </summary>
        public bool Intersects(Extent other)
        {
            return MinX < other.MaxX && other.MinX < MaxX && MinY < other.MaxY && other.MinY < MaxY;
        }
    }
}
