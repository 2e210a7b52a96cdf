using System;

namespace SIMULTAN.Util
{
    /// <summary>
    /// A pair of integers, e.g. a cell position (column, row) or a size (columns, rows)
    /// </summary>
    public struct IntIndex2D : IEquatable<IntIndex2D>
    {
        /// <summary>
        /// The first component
        /// </summary>
        public int X { get; set; }
        /// <summary>
        /// The second component
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// Creates a new index
        /// </summary>
        /// <param name="x">The first component</param>
        /// <param name="y">The second component</param>
        public IntIndex2D(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <inheritdoc/>
        public bool Equals(IntIndex2D other)
        {
            return X == other.X && Y == other.Y;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is IntIndex2D other && Equals(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            unchecked { return X * 397 ^ Y; }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format("({0}, {1})", X, Y);
        }
    }
}
