using ParameterStructure.Referencing;
using System;
using System.Globalization;

namespace ParameterStructure.Component
{
    /// <summary>
    /// Identifies an object: a local id that is unique inside a project and the global id of the project.
    /// </summary>
    public struct SimObjectId : IEquatable<SimObjectId>
    {
        /// <summary>
        /// The id of no object (local id -1, empty global id)
        /// </summary>
        public static readonly SimObjectId Empty = new SimObjectId(Guid.Empty, -1);

        /// <summary>
        /// The id inside the project
        /// </summary>
        public long LocalId { get; }

        private readonly Guid globalId;

        /// <summary>
        /// The id of the project the object belongs to (the id of <see cref="GlobalLocation"/> when it is set)
        /// </summary>
        public Guid GlobalId { get { return this.GlobalLocation != null ? this.GlobalLocation.GlobalID : this.globalId; } }

        /// <summary>
        /// The project the object belongs to; null when only its id is known
        /// </summary>
        public IReferenceLocation GlobalLocation { get; }

        /// <summary>
        /// Initializes a new id
        /// </summary>
        /// <param name="globalId">The id of the project</param>
        /// <param name="localId">The id inside the project</param>
        public SimObjectId(Guid globalId, long localId)
        {
            this.globalId = globalId;
            this.LocalId = localId;
            this.GlobalLocation = null;
        }

        /// <summary>
        /// Initializes a new id inside a project
        /// </summary>
        /// <param name="location">The project</param>
        /// <param name="localId">The id inside the project</param>
        public SimObjectId(IReferenceLocation location, long localId)
        {
            this.globalId = location?.GlobalID ?? Guid.Empty;
            this.LocalId = localId;
            this.GlobalLocation = location;
        }

        /// <inheritdoc/>
        public bool Equals(SimObjectId other)
        {
            return this.LocalId == other.LocalId && this.GlobalId == other.GlobalId;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is SimObjectId other && Equals(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return this.LocalId.GetHashCode() ^ this.GlobalId.GetHashCode();
        }

        /// <summary>
        /// Compares two ids
        /// </summary>
        public static bool operator ==(SimObjectId lhs, SimObjectId rhs)
        {
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Compares two ids
        /// </summary>
        public static bool operator !=(SimObjectId lhs, SimObjectId rhs)
        {
            return !lhs.Equals(rhs);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", this.GlobalId, this.LocalId);
        }
    }
}
