// Stand-in for the outside library BruTile: a tile's address with the area it covers.
namespace BruTile
{
    /// <summary>
    /// A tile: its index and the map area it covers.
    /// </summary>
    public class TileInfo
    {
        public TileIndex Index { get; set; }
        public Extent Extent { get; set; }
    }
}
