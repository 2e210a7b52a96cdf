using System;

namespace ParameterStructure.Components
{
    /// <summary>
    /// An object that can be the owner or the target of a reference: identified by its local id and the global id of its
    /// project
    /// </summary>
    public interface IReference
    {
        /// <summary>
        /// The id inside the project
        /// </summary>
        long LocalID { get; }

        /// <summary>
        /// The id of the project
        /// </summary>
        Guid GlobalID { get; }
    }
}
