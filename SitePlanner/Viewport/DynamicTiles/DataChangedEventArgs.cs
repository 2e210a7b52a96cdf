/*
 * Holds the outcome of a tile load: an error, a cancellation flag and the tile. All three are set
 * only in the constructor.
 */
using System;

namespace SitePlanner.Viewport.DynamicTiles
{
    public class DataChangedEventArgs
    {
        public DataChangedEventArgs(Exception error, bool cancelled, Tile tile)
        {
            Error = error;
            Cancelled = cancelled;
            Tile = tile;
        }

        public Exception Error { get; private set; }
        public bool Cancelled { get; private set; }
        public Tile Tile { get; private set; }
    }
}
