using ParameterStructure.Assets;
using ParameterStructure.Component;
using ParameterStructure.Mapping;
using ParameterStructure.Parameter;
using ParameterStructure.Referencing;
using ParameterStructure.Values;
using SIMULTAN;
using SIMULTAN.Project.ProjectLoaders;
using SIMULTAN.Util;
using Tests.Components;
using Tests.Project;
using Xunit;
using Component = ParameterStructure.Component.Component;

namespace Tests.Integration
{
    /// <summary>
    /// Names for new and copied items, structure matching of component trees, project membership and references into
    /// other projects kept through a save and load
    /// </summary>
    public class IntegrationTests
    {
        [Fact]
        public void AdmissibleNames_FreeNameIsKept_TakenNamesAndCopiesAreNumbered()
        {
            var taken = new HashSet<string> { "Tool", "Tool (1)" };
            Assert.Equal((true, "New"), AdmissibilityQueries.PropertyNameIsAdmissible("New", x => !taken.Contains(x)));
            Assert.Equal((false, "Tool (2)"), AdmissibilityQueries.PropertyNameIsAdmissible("Tool", x => !taken.Contains(x)));

            // a copy never keeps the original's name, even when nothing is taken
            var copy = string.Format(Lang.GEO_COPY_NAME_FORMAT, "Wall");
            Assert.Equal(copy, AdmissibilityQueries.FindCopyName("Wall", x => false));
            Assert.Equal(copy + " (1)", "Wall".FindCopyName(x => x == copy));
        }

        [Fact]
        public void StructureMatch_FindsTheSubtreesWithTheSameSlots_InAnyOrder_AtTheSameDepth()
        {
            var factory = ComponentTestData.NewFactory();
            Component Building(string name, params string[][] rooms)
            {
                var building = ComponentTestData.Root(factory, name);
                for (int i = 0; i < rooms.Length; i++)
                {
                    var room = ComponentTestData.Child(factory, building, "Room_0" + i, name + " room " + i);
                    for (int j = 0; j < rooms[i].Length; j++)
                        ComponentTestData.Child(factory, room, rooms[i][j] + "_0" + j, "part");
                }
                return building;
            }
            var a = Building("A", new[] { "Wall", "Window" }, new[] { "Wall" });
            var b = Building("B", new[] { "Window", "Wall" });
            var c = Building("C", new[] { "Wall", "Wall" }, new[] { "Window" });

            // pattern: A's first room with one level below it; the rooms are at level 1 of the candidate trees
            var pattern = StructureNode.CreateFromFlattened(a.ContainedComponents["Room_00"], 0, 1, null, "tool");
            var candidates = new[] { a, b, c }.Select(x => StructureNode.CreateFromFlattened(x, 0, 2, null, "tool")).ToList();
            var found = StructureNode.FindStructureMatchFor(pattern, candidates);

            Assert.Equal(new[] { a.ContainedComponents["Room_00"].ID.LocalId, b.ContainedComponents["Room_00"].ID.LocalId },
                found.Select(x => x.IDAsLong));
            Assert.Null(StructureNode.CreateFromFlattened(null, 0, 1, null, "tool"));
        }

        [Fact]
        public void IsInProject_CalculationsResourcesAndValueFields_OfThisProjectOnly()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);

                var wall = data.ComponentAndNetworkManager.CreateEmptyComponent(true, true, null);
                var calc = new Calculation("double", "x*2");
                wall.ContainedCalculations.Add(calc);
                var field = data.ValueManager.CreateValueTable(project, new List<double> { 0 }, "-", new List<double> { 0 }, "-",
                    new List<double> { 0 }, "-", new List<double> { 1 }, true, "Field");
                var folder = project.CreateResourceDirIn("Docs", project.ProjectUnpackFolder);
                Assert.True(project.IsInProject(calc) && project.IsInProject(field) && project.IsInProject(folder));

                var otherAssets = new AssetManager { WorkingDirectory = t.Folder };
                Assert.False(project.IsInProject(new Calculation("double", "x")));
                Assert.False(project.IsInProject(new MultiValueFactory().CreateValueTable(null, new List<double> { 0 }, "-",
                    new List<double> { 0 }, "-", new List<double> { 0 }, "-", new List<double> { 1 }, true, "Other")));
                Assert.False(project.IsInProject(otherAssets.AddResourceDirectory("Other", null, ComponentManagerType.Admin)));

                ProjectTestData.Close(io, project);
            }
        }

        [Fact]
        public void ReferenceIntoAnotherProject_KeepsTheTargetIds_ThroughSaveAndLoad()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);
                var room = data.ComponentAndNetworkManager.CreateEmptyComponent(true, true, null);
                room.Name = "Room";

                // a component of another project with the same local id as the room: the loaded reference must not bind to the room
                var otherFactory = ComponentTestData.NewFactory();
                Component foreign;
                do foreign = otherFactory.CreateEmptyComponent(true, true, null);
                while (foreign.ID.LocalId < room.ID.LocalId);
                Assert.Equal(room.ID.LocalId, foreign.ID.LocalId);
                room.ReferencedComponents.Add(new ComponentReference(room, foreign, new Slot("Wall_01")));

                for (int i = 0; i < 2; i++) // the kept ids survive a second save as well
                {
                    io.Save(project, false);
                    ProjectTestData.Close(io, project);
                    (project, data) = t.Open(io);
                }

                var reference = Assert.Single(data.ComponentAndNetworkManager.ComponentRecord.Single(x => x.Name == "Room").ReferencedComponents);
                Assert.Null(reference.Reference);
                Assert.Equal((foreign.ID.GlobalId, foreign.ID.LocalId, ReferenceLocation.OTHER_PROJECT),
                    (reference.ReferenceGlobalId, reference.ReferenceLocalId, reference.Location));
                Assert.True(reference.RestoreReference(foreign));
                Assert.Same(foreign, reference.Reference);

                ProjectTestData.Close(io, project);
            }
        }
    }
}
