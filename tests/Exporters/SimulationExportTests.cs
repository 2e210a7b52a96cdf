/*
 * Tests for the simulation exporters: the cooling network check, the cooling export to files, and
 * the IdaIce schedule check and export. The cooling check returns a list of error texts built from
 * Lang resources, and the expected lists are compared in order, so the order in which problems are
 * reported is part of what is tested. The cooling export writes nodes, edges, parameters, the
 * system component and each table into a folder that belongs to one test instance, and Dispose
 * removes that folder afterwards. Networks and tables are built in each test with the
 * ComponentTestData helpers (NewFactory, Root, Param) and the local Table helper.
 */
using ParameterStructure.Component;
using ParameterStructure.FlowNetworks;
using ParameterStructure.SpecializedExporters;
using ParameterStructure.Values;
using SIMULTAN;
using Xunit;
using static Tests.Components.ComponentTestData;

namespace Tests.Exporters
{
    /// <summary>
    /// The cooling network export (check and files) and the schedule export
    /// </summary>
    public class SimulationExportTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder named with
        /// a fresh GUID. Creating the DirectoryInfo does not create the directory itself.
        /// </summary>
        private readonly DirectoryInfo folder = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "simexport-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            // Delete(true) removes the exported files as well. The Exists check covers tests that
            // never write here, where Delete would throw.
            if (this.folder.Exists)
                this.folder.Delete(true);
        }

        /// <summary>
        /// Builds a table whose column headers c0, c1, ... come from the width of the first row and
        /// whose row headers are r0, r1, ..., all with unit "-". For example, two rows of two
        /// values give the headers c0, c1 and r0, r1. At least one row is required, because rows[0]
        /// is read.
        /// </summary>
        private static MultiValueBigTable Table(string name, params double[][] rows)
        {
            return new MultiValueBigTable(name, "-", "-", rows[0].Select((x, i) => new MultiValueBigTableHeader("c" + i, "-")),
                rows.Select((x, i) => new MultiValueBigTableHeader("r" + i, "-")), rows);
        }

        [Fact]
        public void CoolingCheck_BadNetwork_NamesEveryProblem()
        {
            var factory = NewFactory();
            // The network is built with faults: A and B share one Device component, C has no
            // content, edge AB has no content, edge CB holds a Pipe, no start node is set and the
            // contained network Sub stays empty.
            var net = new FlowNetwork(Guid.Empty, "Net", "", ComponentManagerType.Admin);
            var a = net.AddNode(0, 0, "A");
            var b = net.AddNode(1, 0, "B");
            var c = net.AddNode(2, 0, "C");
            a.Content = b.Content = Root(factory, "Device");
            var ab = net.AddEdge(a, b, "AB");
            net.AddEdge(c, b, "CB").Content = Root(factory, "Pipe");
            var sub = net.AddFlowNetwork(3, 0, "Sub");

            // Without a system component, the expected order is: the missing-component error, then
            // missing content for node C before edge AB, then the missing start node, then the
            // empty Sub.
            Assert.Equal(new[]
            {
                Lang.CM_EXPORTERS_COOLING_ERR_NO_COMPONENT,
                string.Format(Lang.CM_EXPORTERS_COOLING_ERR_NO_CONTENT, "C", "Net"),
                string.Format(Lang.CM_EXPORTERS_COOLING_ERR_NO_CONTENT, "AB", "Net"),
                string.Format(Lang.CM_EXPORTERS_COOLING_ERR_NO_START, "Net"),
                string.Format(Lang.CM_EXPORTERS_COOLING_ERR_EMPTY, "Sub"),
            }, ExportForSimulation.CheckCoolingNetworkErros(net, null));

            // with a start node, C (only an edge into B) and Sub (no edge) cannot be reached
            net.SetStartNode(a);
            // Giving content to C and AB and a start node to Sub removes those errors. What
            // remains is reachability, plus the empty content of Sub's new node S, which is
            // reported with Sub as its network.
            c.Content = ab.Content = a.Content;
            sub.SetStartNode(sub.AddNode(0, 0, "S"));
            Assert.Equal(new[]
            {
                string.Format(Lang.CM_EXPORTERS_COOLING_ERR_NOT_CONNECTED, "C", "Net"),
                string.Format(Lang.CM_EXPORTERS_COOLING_ERR_NOT_CONNECTED, "Sub", "Net"),
                string.Format(Lang.CM_EXPORTERS_COOLING_ERR_NO_CONTENT, "S", "Sub"),
            }, ExportForSimulation.CheckCoolingNetworkErros(net, a.Content));
            // A null network yields only the no-network error, even when a component is passed.
            Assert.Equal(new[] { Lang.CM_EXPORTERS_COOLING_ERR_NO_NETWORK }, ExportForSimulation.CheckCoolingNetworkErros(null, a.Content));

            // a contained network may be the start node too
            net.SetStartNode(sub);
            // Only the absence of the start error is checked; the other errors of this network may
            // remain.
            Assert.DoesNotContain(string.Format(Lang.CM_EXPORTERS_COOLING_ERR_NO_START, "Net"), ExportForSimulation.CheckCoolingNetworkErros(net, a.Content));
        }

        [Fact]
        public void CoolingExport_WritesNetworkParametersAndTables()
        {
            // The device carries Q, the pipe Anteil and the system T. The system component is
            // passed to the check and to the export separately from the network.
            var factory = NewFactory();
            var device = Root(factory, "Device");
            Param(device, "Q", 100);
            var pipe = Root(factory, "Pipe");
            Param(pipe, "Anteil", 0.5);
            var system = Root(factory, "System");
            Param(system, "T", 6);

            var net = new FlowNetwork(Guid.Empty, "Net", "", ComponentManagerType.Admin);
            var a = net.AddNode(0, 0, "A");
            var b = net.AddNode(1, 0, "B");
            a.Content = b.Content = device;
            net.SetStartNode(a);
            var ab = net.AddEdge(a, b, "AB");
            ab.Content = pipe;
            // the edge's own share overrides the value of the pipe component
            ab.GetUpdatedInstance().InstanceParameterValuesPersistent["Anteil"] = 0.25;
            // An empty error list is the state in which the export below is run.
            Assert.Empty(ExportForSimulation.CheckCoolingNetworkErros(net, system));

            // The slash in the table name appears as an underscore in the file name (Load_1),
            // which TABLE_FILE_FORMAT combines with the table ID.
            var table = Table("Load/1", new[] { 1.5, 2.0 });
            ExportForSimulation.Export(net, new List<MultiValueBigTable> { table }, system, this.folder);

            // Normalises Windows line endings, so the expected texts can use \n on any platform.
            string Read(string name) => File.ReadAllText(Path.Combine(this.folder.FullName, name)).Replace("\r\n", "\n");
            // Fields are separated by semicolons and texts are quoted. Start is 1 only for A, the
            // start node, and End is 0 for both nodes.
            Assert.Equal("\"Network\";\"ID\";\"Name\";\"Kind\";\"Component\";\"Start\";\"End\"\n" +
                $"{net.ID.LocalId};{a.ID.LocalId};\"A\";\"Node\";\"Device\";1;0\n{net.ID.LocalId};{b.ID.LocalId};\"B\";\"Node\";\"Device\";0;0\n",
                Read(ExportForSimulation.NODES_FILE));
            Assert.Equal("\"Network\";\"ID\";\"Name\";\"Start\";\"End\";\"Component\"\n" +
                $"{net.ID.LocalId};{ab.ID.LocalId};\"AB\";{a.ID.LocalId};{b.ID.LocalId};\"Pipe\"\n", Read(ExportForSimulation.EDGES_FILE));
            // The edge row carries 0.25, the instance value, rather than the pipe's 0.5. Numbers
            // are unquoted and use a point as the decimal separator.
            Assert.Contains($"\n{ab.ID.LocalId};\"Anteil\";\"-\";0.25;\"\"\n", Read(ExportForSimulation.PARAMETERS_FILE));
            // Only B's row is checked; it lists Q under the node's own ID, although A holds the
            // same component.
            Assert.Contains($"\n{b.ID.LocalId};\"Q\";\"-\";100;\"\"\n", Read(ExportForSimulation.PARAMETERS_FILE));
            // The system component's parameters get a file of their own, without an ID column.
            Assert.Equal("\"Parameter\";\"Unit\";\"Value\";\"Text\"\n\"T\";\"-\";6;\"\"\n", Read(ExportForSimulation.COMPONENT_FILE));
            // A table row is written as its header name, its unit and its values, and 2.0 is
            // written as 2.
            Assert.Contains("\"r0\";\"-\";1.5;2\n", Read(string.Format(ExportForSimulation.TABLE_FILE_FORMAT, table.ID, "Load_1")));
        }

        [Fact]
        public void IdaIceSchedule_CheckFindsBadTablesAndExportWritesOneLinePerRow()
        {
            // Without a table, only the no-table error is returned.
            Assert.Equal(new[] { Lang.CM_EXPORTERS_IDAICE_ERR_NO_TABLE }, IdaIceExporter.CheckIdaIceExportForErrors(null));
            // A table with a single column yields only the shape error, and nothing about its
            // cells.
            Assert.Equal(new[] { string.Format(Lang.CM_EXPORTERS_IDAICE_ERR_SHAPE, "One") },
                IdaIceExporter.CheckIdaIceExportForErrors(Table("One", new[] { 0.0 }, new[] { 1.0 })));
            // Rows r1 and r2 both start at time 1.0. r1 also holds NaN in c1, which is reported as
            // not a number. r2, whose time does not rise above r1's, gets the time-order error.
            Assert.Equal(new[]
            {
                string.Format(Lang.CM_EXPORTERS_IDAICE_ERR_NOT_A_NUMBER, "r1", "c1"),
                string.Format(Lang.CM_EXPORTERS_IDAICE_ERR_TIME_ORDER, "r2"),
            }, IdaIceExporter.CheckIdaIceExportForErrors(Table("S", new[] { 0.0, 1 }, new[] { 1.0, double.NaN }, new[] { 1.0, 2 })));

            // The times 0, 8 and 17.5 rise strictly and every cell is a number, so the check
            // passes.
            var schedule = Table("S", new[] { 0.0, 0.5, 1 }, new[] { 8.0, 1.25, 0 }, new[] { 17.5, 0, 0 });
            Assert.Empty(IdaIceExporter.CheckIdaIceExportForErrors(schedule));
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "schedule-" + Guid.NewGuid().ToString("N") + ".idm"));
            try
            {
                IdaIceExporter.ExportIdaIceSchedule(schedule, file);
                // Each row becomes one tab-separated line, with numbers in their shortest form
                // (1.0 as 1, 0.0 as 0).
                Assert.Equal(new[] { "0\t0.5\t1", "8\t1.25\t0", "17.5\t0\t0" }, File.ReadAllLines(file.FullName));
                // A null table throws ArgumentException here, whereas the check returns an error
                // text for it.
                Assert.Throws<ArgumentException>(() => IdaIceExporter.ExportIdaIceSchedule(null, file));
            }
            finally
            {
                // FileInfo.Delete does not throw for a missing file, so the cleanup also runs when
                // the export never wrote the file.
                file.Delete();
            }
        }
    }
}
