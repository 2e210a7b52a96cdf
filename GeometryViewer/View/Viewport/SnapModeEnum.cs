using System;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Flags: modes combine bitwise, and All sets every bit.
    /// </summary>
    [Flags]
    public enum SnapModeEnum
    {
        /// <summary>
        /// Snapping off
        /// </summary>
        None = 0b0000,

        /// <summary>
        /// Snaps to points
        /// </summary>
        Point = 0b0001,

        Middle = 0b0010,

        /// <summary>
        /// Snaps points to lines
        /// </summary>
        Line = 0b0100,

        /// <summary>
        /// Snaps to grid directions
        /// </summary>
        Direction = 0b1000,

        /// <summary>
        /// Use all options
        /// </summary>
        All = 0b1111,
    }
}
