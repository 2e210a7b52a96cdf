/*
 * When a tile finishes, raises TileUpdated for that tile and for each cached neighbour. Each event
 * carries a 3x3 grid of the cached tiles around the tile it names. Positions that are not in the
 * cache produce no event.
 */
using System;
using BruTile;
using BruTile.Cache;

namespace SitePlanner.Viewport.DynamicTiles
{
    public class TileTracker
    {
        private ITileCache<Tile> tileCache;

        public delegate void TileUpdatedEventHandler(object sender, TileEventArgs args);
        public event TileUpdatedEventHandler TileUpdated;

        public TileTracker(ITileCache<Tile> tileCache)
        {
            if (tileCache == null) throw new ArgumentNullException();
            this.tileCache = tileCache;
        }

        public void TileFinished(TileIndex index)
        {
            // Visits the 3x3 block centred on index, index included. It raises up to nine events,
            // with the column offset in the outer loop.
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    // Offsets are not bounds-checked, so at a grid edge Col or Row can go
                    // negative.
                    var i = new TileIndex(index.Col + x, index.Row + y, index.Level);
                    var tile = tileCache.Find(i);
                    if (tile != null)
                    {
                        var surroundingTiles = GetSurroundingTiles(i);
                        OnTileUpdated(new TileEventArgs(i, surroundingTiles));
                    }
                }
            }
        }

        private Tile[,] GetSurroundingTiles(TileIndex index)
        {
            // Uncached slots stay null. Slot [x+1,y+1] holds the tile at column offset x and row
            // offset y, so [1,1] is index itself and [0,2] is Col-1, Row+1.
            var result = new Tile[3, 3];
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    
                    var tile = tileCache.Find(new TileIndex(index.Col + x, index.Row + y, index.Level));
                    if (tile != null)
                    {
                        result[x + 1, y + 1] = tile;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// With no subscribers, raising the event does nothing.
        /// </summary>
        private void OnTileUpdated(TileEventArgs args) => TileUpdated?.Invoke(this, args);

        public class TileEventArgs : EventArgs
        {
            public TileIndex Index { get; }
            public Tile[,] SurroundingTiles { get; }

            public TileEventArgs(TileIndex index, Tile[,] surroundingTiles)
            {
                Index = index;
                SurroundingTiles = surroundingTiles;
            }
        }
    }
}
