using System;

namespace ParameterStructure.Geometry
{
    /// <summary>
    /// Identifies a geometry element by the resource key of its geometry file and its id inside that file
    /// </summary>
    public struct GeometricReference : IEquatable<GeometricReference>
    {
        /// <summary>
        /// A reference to nothing (file -1, geometry 0)
        /// </summary>
        public static readonly GeometricReference Empty = new GeometricReference(-1, 0);

        /// <summary>
        /// The resource key of the geometry file
        /// </summary>
        public int FileId { get; }

        /// <summary>
        /// The id of the element inside the file
        /// </summary>
        public ulong GeometryId { get; }

        public GeometricReference(int fileId, ulong geometryId)
        {
            this.FileId = fileId;
            this.GeometryId = geometryId;
        }

        /// <inheritdoc/>
        public bool Equals(GeometricReference other)
        {
            return this.FileId == other.FileId && this.GeometryId == other.GeometryId;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is GeometricReference other && this.Equals(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return this.FileId.GetHashCode() * 397 ^ this.GeometryId.GetHashCode();
        }

        /// <summary>Compares two references</summary>
        public static bool operator ==(GeometricReference lhs, GeometricReference rhs) { return lhs.Equals(rhs); }

        /// <summary>Compares two references</summary>
        public static bool operator !=(GeometricReference lhs, GeometricReference rhs) { return !lhs.Equals(rhs); }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format("{0}:{1}", this.FileId, this.GeometryId);
        }
    }
}
