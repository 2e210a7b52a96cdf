using System;

namespace GeometryViewer.Model
{
    /// <summary>
    /// Thrown when a geometry model refers to geometry it does not contain (e.g. while saving)
    /// </summary>
    public class ModelInconsistentException : Exception
    {
        /// <summary>
        /// Creates a new instance with a message that tells what is inconsistent
        /// </summary>
        public ModelInconsistentException(string message) : base(message) { }
    }
}
