using ParameterStructure.FlowNetworks;
using ParameterStructure.Values;
using SIMULTAN;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ComponentType = ParameterStructure.Component.Component;

namespace ParameterStructure.SpecializedExporters
{
    /// <summary>
    /// Exports a cooling network for a simulation as plain CSV files (';' between cells, '.' as decimal separator, texts
    /// in double quotes) into a folder: the nodes, the edges, the parameter values of the components placed in the network,
    /// the parameters of the component that describes the simulation, and one file per time-series table.
    /// </summary>
    public static class ExportForSimulation
    {
        /// <summary>The file with one line per node and contained network</summary>
        public const string NODES_FILE = "nodes.csv";
        /// <summary>The file with one line per edge</summary>
        public const string EDGES_FILE = "edges.csv";
        /// <summary>The file with one line per parameter of the components placed at nodes and edges</summary>
        public const string PARAMETERS_FILE = "parameters.csv";
        /// <summary>The file with the parameters of the component given to the export</summary>
        public const string COMPONENT_FILE = "component.csv";
        /// <summary>The name of the file of a table: table id and table name</summary>
        public const string TABLE_FILE_FORMAT = "table_{0}_{1}.csv";

        private const string DELIMITER = ";";

        #region Check

        /// <summary>
        /// Checks whether a network can be exported: a network and a component are given, and every network of the
        /// hierarchy (the network and all networks contained in it) holds nodes, has a start node, every node and edge
        /// holds a component, and every node and contained network can be reached from the start node along the edges.
        /// </summary>
        /// <param name="component">The component that describes the simulation</param>
        /// <returns>The error messages; empty when the network can be exported</returns>
        public static List<string> CheckCoolingNetworkErros(FlowNetwork network, ComponentType component)
        {
            var errors = new List<string>();
            if (network == null)
                errors.Add(Lang.CM_EXPORTERS_COOLING_ERR_NO_NETWORK);
            if (component == null)
                errors.Add(Lang.CM_EXPORTERS_COOLING_ERR_NO_COMPONENT);
            if (network == null)
                return errors;

            foreach (var net in Hierarchy(network))
            {
                var nodes = NodesOf(net).ToList();
                if (nodes.Count == 0)
                {
                    errors.Add(string.Format(Lang.CM_EXPORTERS_COOLING_ERR_EMPTY, net.Name));
                    continue;
                }

                foreach (var element in net.ContainedNodes.Values.Cast<FlNetElement>().Concat(net.ContainedEdges.Values).Where(x => x.Content == null))
                    errors.Add(string.Format(Lang.CM_EXPORTERS_COOLING_ERR_NO_CONTENT, element.Name, net.Name));

                if (!net.TryGetNode(net.NodeStart_ID, out var start))
                {
                    errors.Add(string.Format(Lang.CM_EXPORTERS_COOLING_ERR_NO_START, net.Name));
                    continue;
                }

                var reached = Reachable(start);
                foreach (var node in nodes.Where(x => !reached.Contains(x)))
                    errors.Add(string.Format(Lang.CM_EXPORTERS_COOLING_ERR_NOT_CONNECTED, node.Name, net.Name));
            }
            return errors;
        }

        private static HashSet<FlNetNode> Reachable(FlNetNode start)
        {
            var reached = new HashSet<FlNetNode> { start };
            var open = new Queue<FlNetNode>(reached);
            while (open.Count > 0)
            {
                foreach (var edge in open.Dequeue().Edges_Out)
                {
                    if (edge.End != null && reached.Add(edge.End))
                        open.Enqueue(edge.End);
                }
            }
            return reached;
        }

        #endregion

        #region Export

        /// <summary>
        /// Writes the network, the parameters of the component and the tables into the folder (created when missing).
        /// Existing files of the same names are overwritten. Check the network with <see cref="CheckCoolingNetworkErros"/>
        /// first.
        /// </summary>
        /// <param name="tables">The time-series tables, one file each (see <see cref="BigTableToCSVExporter"/>)</param>
        /// <param name="component">The component that describes the simulation</param>
        /// <param name="directory">The folder</param>
        public static void Export(FlowNetwork network, List<MultiValueBigTable> tables, ComponentType component, DirectoryInfo directory)
        {
            if (network == null) throw new ArgumentNullException(nameof(network));
            if (tables == null) throw new ArgumentNullException(nameof(tables));
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (directory == null) throw new ArgumentNullException(nameof(directory));

            directory.Create();
            var networks = Hierarchy(network).ToList();

            var nodes = new StringBuilder();
            AppendLine(nodes, Text("Network"), Text("ID"), Text("Name"), Text("Kind"), Text("Component"), Text("Start"), Text("End"));
            foreach (var net in networks)
            {
                foreach (var node in NodesOf(net))
                    AppendLine(nodes, Number(net.ID.LocalId), Number(node.ID.LocalId), Text(node.Name), Text(node is FlowNetwork ? "Network" : "Node"),
                        Text(node.Content?.Name), Number(net.NodeStart_ID == node.ID.LocalId ? 1 : 0), Number(net.NodeEnd_ID == node.ID.LocalId ? 1 : 0));
            }
            Write(directory, NODES_FILE, nodes);

            var edges = new StringBuilder();
            AppendLine(edges, Text("Network"), Text("ID"), Text("Name"), Text("Start"), Text("End"), Text("Component"));
            foreach (var net in networks)
            {
                foreach (var edge in net.ContainedEdges.Values)
                    AppendLine(edges, Number(net.ID.LocalId), Number(edge.ID.LocalId), Text(edge.Name),
                        edge.Start == null ? string.Empty : Number(edge.Start.ID.LocalId), edge.End == null ? string.Empty : Number(edge.End.ID.LocalId),
                        Text(edge.Content?.Name));
            }
            Write(directory, EDGES_FILE, edges);

            // the value of an element is the value of its instance where the instance has one, else that of the parameter
            var parameters = new StringBuilder();
            AppendLine(parameters, Text("Element"), Text("Parameter"), Text("Unit"), Text("Value"), Text("Text"));
            foreach (var net in networks)
            {
                foreach (var element in NodesOf(net).Cast<FlNetElement>().Concat(net.ContainedEdges.Values).Where(x => x.Content != null))
                {
                    var instance = element.GetUpdatedInstance(false);
                    foreach (var parameter in element.Content.ContainedParameters.Values.Where(x => x != null))
                    {
                        double value = parameter.ValueCurrent;
                        if (instance != null && instance.InstanceParameterValuesPersistent.TryGetValue(parameter.Name ?? string.Empty, out double instanceValue))
                            value = instanceValue;
                        AppendLine(parameters, Number(element.ID.LocalId), Text(parameter.Name), Text(parameter.Unit), Number(value), Text(parameter.TextValue));
                    }
                }
            }
            Write(directory, PARAMETERS_FILE, parameters);

            var componentText = new StringBuilder();
            AppendLine(componentText, Text("Parameter"), Text("Unit"), Text("Value"), Text("Text"));
            foreach (var parameter in component.ContainedParameters.Values.Where(x => x != null))
                AppendLine(componentText, Text(parameter.Name), Text(parameter.Unit), Number(parameter.ValueCurrent), Text(parameter.TextValue));
            Write(directory, COMPONENT_FILE, componentText);

            foreach (var table in tables.Where(x => x != null))
            {
                string fileName = string.Format(CultureInfo.InvariantCulture, TABLE_FILE_FORMAT, table.ID, FileNamePart(table.Name));
                BigTableToCSVExporter.ExportToCSV(table, Path.Combine(directory.FullName, fileName), DELIMITER, ".", "\"", true, true, true, true);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The network and all networks contained in it
        /// </summary>
        private static IEnumerable<FlowNetwork> Hierarchy(FlowNetwork network)
        {
            return new[] { network }.Concat(network.GetNestedNetworks());
        }

        /// <summary>
        /// The nodes and the directly contained networks of a network: everything an edge of it may connect
        /// </summary>
        private static IEnumerable<FlNetNode> NodesOf(FlowNetwork network)
        {
            return network.ContainedNodes.Values.Concat(network.ContainedFlowNetworks.Values);
        }

        private static string Text(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        private static string Number(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static string Number(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static void AppendLine(StringBuilder sb, params string[] cells)
        {
            sb.Append(string.Join(DELIMITER, cells));
            sb.Append(Environment.NewLine);
        }

        private static void Write(DirectoryInfo directory, string fileName, StringBuilder text)
        {
            File.WriteAllText(Path.Combine(directory.FullName, fileName), text.ToString(), new UTF8Encoding(false));
        }

        private static string FileNamePart(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string((name ?? string.Empty).Select(x => invalid.Contains(x) ? '_' : x).ToArray());
        }

        #endregion
    }
}
