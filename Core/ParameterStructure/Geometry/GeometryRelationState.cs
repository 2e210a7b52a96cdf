using System;
using System.Collections.Generic;
using System.Linq;

namespace ParameterStructure.Geometry
{
    /// <summary>
    /// What a component instance is placed in
    /// </summary>
    public enum GeometryRelationType
    {
        /// <summary>No placement</summary>
        Undefined = 0,
        /// <summary>The instance describes a volume</summary>
        Describes3D = 1,
        /// <summary>The instance describes a face</summary>
        Describes2D = 2,
        /// <summary>The instance describes an edge or a polyline</summary>
        Describes1D = 3,
        /// <summary>The instance describes a vertex</summary>
        Describes0D = 4,
        /// <summary>The instance is aligned with a geometry element (e.g. a layer on a wall)</summary>
        AlignedWith = 5,
        /// <summary>The instance is contained in a geometry element (e.g. a device in a room)</summary>
        ContainedIn = 6,
        /// <summary>The instance is placed at a node of a flow network</summary>
        Node = 7,
        /// <summary>The instance is placed at an edge (segment) of a flow network</summary>
        Segment = 8,
        /// <summary>The instance is a building of the site planner</summary>
        Sig3D = 9,
    }

    /// <summary>
    /// How a realized instance relates to its geometry
    /// </summary>
    public enum GeometryConnectionState
    {
        /// <summary>The instance is not placed in geometry</summary>
        NotConnected = 0,
        /// <summary>The geometry exists and matches the instance</summary>
        Connected = 1,
        /// <summary>The geometry the instance was placed in does not exist any more</summary>
        Disconnected = 2,
        /// <summary>The geometry exists but changed since the instance was placed</summary>
        Modified = 3,
    }

    /// <summary>
    /// The state of the placement of a component instance: the kind of placement, whether it is realized in geometry and
    /// how it is connected
    /// </summary>
    public struct GeometryRelationState : IEquatable<GeometryRelationState>
    {
        /// <summary>
        /// The kind of placement
        /// </summary>
        public GeometryRelationType Type { get; }

        /// <summary>
        /// True when the instance is placed in existing geometry
        /// </summary>
        public bool IsRealized { get; }

        /// <summary>
        /// How the instance is connected to its geometry
        /// </summary>
        public GeometryConnectionState ConnectionState { get; }

        /// <summary>
        /// Creates a state; a realized state is connected, an unrealized one not connected
        /// </summary>
        /// <param name="type">The kind of placement</param>
        /// <param name="isRealized">Whether the instance is placed in geometry</param>
        public GeometryRelationState(GeometryRelationType type, bool isRealized)
            : this(type, isRealized, isRealized ? GeometryConnectionState.Connected : GeometryConnectionState.NotConnected)
        { }

        /// <summary>
        /// Creates a state
        /// </summary>
        /// <param name="type">The kind of placement</param>
        /// <param name="isRealized">Whether the instance is placed in geometry</param>
        /// <param name="connectionState">How the instance is connected</param>
        public GeometryRelationState(GeometryRelationType type, bool isRealized, GeometryConnectionState connectionState)
        {
            this.Type = type;
            this.IsRealized = isRealized;
            this.ConnectionState = connectionState;
        }

        /// <summary>
        /// Combines the states of all instances of a component: the type of the first instance, realized when any
        /// instance is realized, and the most severe connection state of the realized instances (disconnected before
        /// modified before connected). No instances give an undefined, unrealized state.
        /// </summary>
        /// <param name="states">The states of the instances</param>
        public static GeometryRelationState Combine(IEnumerable<GeometryRelationState> states)
        {
            var list = states.ToList();
            if (list.Count == 0)
                return new GeometryRelationState(GeometryRelationType.Undefined, false);

            var realized = list.Where(x => x.IsRealized).ToList();
            var connection = GeometryConnectionState.NotConnected;
            if (realized.Any(x => x.ConnectionState == GeometryConnectionState.Disconnected))
                connection = GeometryConnectionState.Disconnected;
            else if (realized.Any(x => x.ConnectionState == GeometryConnectionState.Modified))
                connection = GeometryConnectionState.Modified;
            else if (realized.Any(x => x.ConnectionState == GeometryConnectionState.Connected))
                connection = GeometryConnectionState.Connected;

            return new GeometryRelationState(list[0].Type, realized.Count > 0, connection);
        }

        /// <inheritdoc/>
        public bool Equals(GeometryRelationState other)
        {
            return this.Type == other.Type && this.IsRealized == other.IsRealized && this.ConnectionState == other.ConnectionState;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is GeometryRelationState other && this.Equals(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return ((int)this.Type * 7 + (this.IsRealized ? 1 : 0)) * 5 + (int)this.ConnectionState;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format("{0} ({1}, {2})", this.Type, this.IsRealized ? "realized" : "not realized", this.ConnectionState);
        }
    }
}
