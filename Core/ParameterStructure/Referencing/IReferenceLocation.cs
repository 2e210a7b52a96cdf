using System;

namespace ParameterStructure.Referencing
{
    /// <summary>
    /// The place (project) that objects and their ids belong to
    /// </summary>
    public interface IReferenceLocation
    {
        /// <summary>
        /// The id of the place
        /// </summary>
        Guid GlobalID { get; }
    }
}
