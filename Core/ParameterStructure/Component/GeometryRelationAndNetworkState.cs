using ParameterStructure.Geometry;

namespace ParameterStructure.Component
{
    /// <summary>
    /// The relation of a component to geometry together with whether the component is bound in a network, for display
    /// </summary>
    public class GeometryRelationAndNetworkState
    {
        /// <summary>
        /// The relation to geometry
        /// </summary>
        public GeometryRelationState GeometryState { get; }

        /// <summary>
        /// True when the component is bound in a network
        /// </summary>
        public bool IsBoundInNetwork { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="geometryState">The relation to geometry</param>
        /// <param name="isBoundInNetwork">True when the component is bound in a network</param>
        public GeometryRelationAndNetworkState(GeometryRelationState geometryState, bool isBoundInNetwork)
        {
            this.GeometryState = geometryState;
            this.IsBoundInNetwork = isBoundInNetwork;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is GeometryRelationAndNetworkState other && other.GeometryState.Equals(this.GeometryState) &&
                other.IsBoundInNetwork == this.IsBoundInNetwork;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return GeometryState.GetHashCode() * 31 + IsBoundInNetwork.GetHashCode();
        }
    }
}
