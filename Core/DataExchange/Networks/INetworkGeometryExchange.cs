using ParameterStructure.FlowNetworks;
using System.IO;

namespace SIMULTAN.DataExchange.Networks
{
    /// <summary>
    /// Connects the networks of a project with the geometry files that show them
    /// </summary>
    public interface INetworkGeometryExchange
    {
        /// <summary>
        /// The geometry file that shows a network
        /// </summary>
        /// <returns>The file, or null when the network is not shown in a geometry file</returns>
        FileInfo GetNetworkRepresentationFile(FlowNetwork network);

        /// <summary>
        /// The key of the resource of a geometry file
        /// </summary>
        /// <returns>The key, or -1 when the file is no resource of the project</returns>
        int GetNetworkRepresentationFileIndex(FileInfo file);
    }
}
