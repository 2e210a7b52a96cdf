// Stand-in for the outside library BruTile: the address of one tile.
using System;

namespace BruTile
{
    /// <summary>
    /// Column, row and zoom level of a tile; equal values address the same tile (used as cache key).
    /// </summary>
    public struct TileIndex : IEquatable<TileIndex>
    {
        public TileIndex(int col, int row, int level)
        {
            Col = col;
            Row = row;
            Level = level;
        }

        public int Col { get; }
        public int Row { get; }
        public int Level { get; }

        public bool Equals(TileIndex other)
        {
            return Col == other.Col && Row == other.Row && Level == other.Level;
        }

        public override bool Equals(object obj)
        {
            return obj is TileIndex other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (Col * 397 ^ Row) * 397 ^ Level;
        }
    }
}
