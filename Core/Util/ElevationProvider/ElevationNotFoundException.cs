using System;

namespace SIMULTAN.Util.ElevationProvider
{
    /// <summary>
    /// Thrown when an elevation provider cannot tell the height at a point
    /// </summary>
    public class ElevationNotFoundException : Exception
    {
        /// <summary>
        /// Creates a new exception
        /// </summary>
        /// <param name="message">Why no height was found</param>
        public ElevationNotFoundException(string message) : base(message) { }

        /// <summary>
        /// Creates a new exception
        /// </summary>
        /// <param name="message">Why no height was found</param>
        /// <param name="innerException">The error that caused it</param>
        public ElevationNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
