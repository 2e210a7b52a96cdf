using ParameterStructure.FlowNetworks;

namespace ParameterStructure.Component
{
    /// <summary>
    /// Whether a network has a geometric representation, for display and for enabling commands
    /// </summary>
    public class NetworkGeometryState
    {
        public FlowNetwork Network { get; }

        /// <summary>
        /// True when the geometry file that represents the network exists
        /// </summary>
        public bool HasGeometricRep { get; }

        /// <summary>
        /// True when the network has been assigned to a geometry file (its representation can be removed)
        /// </summary>
        public bool HasSetParentInGeometry { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="hasGeometricRep">True when the representing geometry file exists</param>
        public NetworkGeometryState(FlowNetwork network, bool hasGeometricRep)
        {
            this.Network = network;
            this.HasGeometricRep = hasGeometricRep;
            this.HasSetParentInGeometry = network != null && network.IndexOfGeometricRepFile >= 0;
        }
    }
}
