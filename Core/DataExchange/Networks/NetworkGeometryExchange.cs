using ParameterStructure.FlowNetworks;
using System;
using System.IO;

namespace SIMULTAN.DataExchange.Networks
{
    /// <summary>
    /// Finds the geometry files that show networks. A network names the resource key of its geometry file
    /// (<see cref="FlowNetwork.IndexOfGeometricRepFile"/>, -1 when it has none).
    /// </summary>
    public class NetworkGeometryExchange : INetworkGeometryExchange
    {
        private readonly ComponentGeometryExchange owner;

        /// <summary>
        /// Creates the exchange
        /// </summary>
        /// <param name="owner">The exchange between components and geometry of the project</param>
        public NetworkGeometryExchange(ComponentGeometryExchange owner)
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
        }

        /// <inheritdoc />
        public FileInfo GetNetworkRepresentationFile(FlowNetwork network)
        {
            if (network == null || network.IndexOfGeometricRepFile < 0)
                return null;
            return this.owner.GetFileFromResourceIndex(network.IndexOfGeometricRepFile);
        }

        /// <inheritdoc />
        public int GetNetworkRepresentationFileIndex(FileInfo file)
        {
            return this.owner.GetResourceFileIndex(file);
        }
    }
}
