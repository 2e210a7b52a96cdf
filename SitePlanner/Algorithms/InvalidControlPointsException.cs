using System;

namespace SitePlanner.Algorithms
{
    /// <summary>
    /// Exception to catch any incorrect control points
    /// </summary>
    public class InvalidControlPointsException : Exception
    {
        /// <summary>
        /// Raised when control points are rejected; the message carries the reason.
        /// </summary>
        public InvalidControlPointsException(string message) : base(message) { }
    }
}
