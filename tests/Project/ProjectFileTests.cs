/*
 * Checks saving, loading and closing of zipped project files through ZipProjectIO. The
 * ProjectTestData fixture supplies a project file and its folder, an admin user and an app key,
 * and it opens projects as pairs of project and data manager. Most tests build content in an
 * opened project, save it, close it, open it again and check that objects and the links between
 * them come back as new objects tied to the reopened project. Others cover authentication after
 * loading, child projects, error codes for failing loads and save-as, and which objects count as
 * part of a project.
 */
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Algorithms.ComponentFactory;
using ParameterStructure.Assets;
using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using ParameterStructure.Parameter;
using ParameterStructure.Referencing;
using ParameterStructure.Values;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.Project.ProjectLoaders;
using SIMULTAN.Project.ProjectUtils;
using System.IO.Compression;
using Xunit;
using static Tests.Components.ComponentTestData;
using Component = ParameterStructure.Component.Component;

namespace Tests.Project
{
    public class ProjectFileTests
    {
        [Fact]
        public void NewProject_SavedWithBackupClosed_OpensAgainWithSameContent()
        {
            // The fixture is disposed when the block ends, after the projects opened from it have
            // been closed through ProjectTestData.Close.
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);
                var projectId = project.GlobalID;
                var wall = data.ComponentAndNetworkManager.CreateEmptyComponent(true, true, null);
                wall.Name = "Wall";
                var d = new Parameter("d", "m", 0.25, ParameterOperations.All);
                wall.ContainedParameters.Add(d.ID, d);

                // as the save command saves: the backup keeps the file as it was before
                project.UpdateBackupFile();
                // Save comes after UpdateBackupFile, so the backup keeps the file as it was before
                // this save, with no components, as the last block expects.
                io.Save(project, false);
                // A successful save clears the unsaved-changes flag.
                Assert.False(project.ContainsUnsavedChanges);
                ProjectTestData.Close(io, project);
                // Closing removes the folder the project was unpacked into.
                Assert.False(Directory.Exists(project.ProjectUnpackFolder.FullName));

                var (again, data2) = t.Open(io);
                // GlobalID survives saving and reopening; the reopened project is a new object
                // holding the one component Wall with its 0.25 parameter.
                Assert.Equal(projectId, again.GlobalID);
                var wall2 = Assert.Single(data2.ComponentAndNetworkManager.ComponentRecord);
                Assert.Equal(("Wall", 0.25), (wall2.Name, Assert.Single(wall2.ContainedParameters.Values).ValueCurrent));
                ProjectTestData.Close(io, again);

                // The backup is itself a project file with the same GlobalID, and it opens through
                // the fixture when its file is passed.
                var (backup, backupData) = t.Open(io, project.BackupFile);
                Assert.Equal(projectId, backup.GlobalID);
                Assert.Empty(backupData.ComponentAndNetworkManager.ComponentRecord);
                ProjectTestData.Close(io, backup);
            }
        }

        [Fact]
        public void SaveAndLoad_KeepsTheLinksBetweenComponentsValueFieldsAndNetworks()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);

                // value field, components with parameters, a pointer, a calculation, a sub-component and a reference
                var table = data.ValueManager.CreateValueTable(project, new List<double> { 0, 1 }, "m", new List<double> { 0 }, "-",
                    new List<double> { 0 }, "-", new List<double> { 2.5, 3.5 }, true, "Thickness");
                var wall = data.ComponentAndNetworkManager.CreateEmptyComponent(true, true, null);
                wall.Name = "Wall";
                wall.Visibility = ComponentVisibility.Public;
                var d = new Parameter("d", "m", 0.0, ParameterOperations.All);
                wall.ContainedParameters.Add(d.ID, d);
                // The pointer addresses index 1 of the table's first axis and 0 of the others;
                // after reload d reads 3.5, the second of the values 2.5 and 3.5.
                d.MultiValuePointer = new MultiValueTable.MultiValueTablePointer(table, 1, 0, 0);
                var twice = new Parameter("d2", "m", 0.0, ParameterOperations.All);
                wall.ContainedParameters.Add(twice.ID, twice);
                var calc = new Calculation("double", "x*2");
                // The calculation reads d as x and writes its result into d2; after reload both
                // ends must point to the reloaded parameters of Wall.
                calc.InputParams["x"] = d;
                calc.ReturnParams["out"] = twice;
                wall.ContainedCalculations.Add(calc);
                var layer = new Component { Name = "Layer" };
                // A sub-component is stored under its slot key and is looked up by that key after
                // loading.
                wall.ContainedComponents.Add("Layer_01", layer);
                var room = data.ComponentAndNetworkManager.CreateEmptyComponent(true, true, null);
                room.Name = "Room";
                // Room refers to Wall through a slot; after loading, the reference must resolve to
                // the reloaded Wall object.
                room.ReferencedComponents.Add(new ParameterStructure.Referencing.ComponentReference(room, wall, new ParameterStructure.Referencing.Slot("Wall_01")));

                var network = data.ComponentAndNetworkManager.CreateEmptyNetwork(ComponentManagerType.Admin);
                var a = network.AddNode(0, 0, "A");
                var b = network.AddNode(10, 5, "B");
                // The edge carries Room as content, so loading the network has to restore a link
                // to a component as well.
                network.AddEdge(a, b, "AB").Content = room;

                io.Save(project, false);
                ProjectTestData.Close(io, project);
                var (again, data2) = t.Open(io);

                var field = Assert.Single(data2.ValueManager.ValueRecord);
                Assert.Equal("Thickness", field.Name);
                var wall2 = data2.ComponentAndNetworkManager.ComponentRecord.Single(x => x.Name == "Wall");
                var room2 = data2.ComponentAndNetworkManager.ComponentRecord.Single(x => x.Name == "Room");
                Assert.Equal(ComponentVisibility.Public, wall2.Visibility);
                // The reloaded component's id names the reopened project as its global location.
                Assert.Same(again, wall2.ID.GlobalLocation);
                var d2 = wall2.ContainedParameters.Values.Single(x => x.Name == "d");
                // The pointer resolves to the reloaded value field itself, and d reads its value
                // through it.
                Assert.Same(field, d2.MultiValuePointer.ValueField);
                Assert.Equal(3.5, d2.ValueCurrent);
                var calc2 = Assert.Single(wall2.ContainedCalculations);
                Assert.Same(d2, calc2.InputParams["x"]);
                Assert.Same(wall2.ContainedParameters.Values.Single(x => x.Name == "d2"), calc2.ReturnParams["out"]);
                Assert.Equal("Layer", wall2.ContainedComponents["Layer_01"].Name);
                Assert.Same(wall2, Assert.Single(room2.ReferencedComponents).Reference);

                var network2 = Assert.Single(data2.ComponentAndNetworkManager.NetworkRecord);
                // The names are sorted before comparing, so the order of the node dictionary does
                // not matter.
                Assert.Equal(new[] { "A", "B" }, network2.ContainedNodes.Values.Select(x => x.Name).OrderBy(x => x));
                var edge = Assert.Single(network2.ContainedEdges.Values);
                Assert.Equal(("A", "B"), (edge.Start.Name, edge.End.Name));
                Assert.Same(room2, edge.Content);

                ProjectTestData.Close(io, again);
            }
        }

        [Fact]
        public void Loading_ShowsOnlyPublicComponents_UntilAUserIsAuthenticated()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);
                // Hidden keeps the default visibility and Shown is made public; a load without
                // authentication lists only the public one.
                data.ComponentAndNetworkManager.CreateEmptyComponent(true, true, null).Name = "Hidden";
                var shown = data.ComponentAndNetworkManager.CreateEmptyComponent(true, true, null);
                shown.Name = "Shown";
                shown.Visibility = ComponentVisibility.Public;
                io.Save(project, false);
                ProjectTestData.Close(io, project);

                var data2 = new ProjectDataManager(ComponentManagerType.Admin);
                // Load only reads the file into a fresh data manager and returns the project
                // without a user.
                var loaded = io.Load(t.File, data2);
                Assert.Equal(new[] { "Shown" }, data2.ComponentAndNetworkManager.ComponentRecord.Select(x => x.Name));

                // A user object built here from the fixture admin's id is not authenticated: the
                // call returns null, and OpenAfterAuthentication afterwards throws.
                var wrong = new ParameterStructure.Users.User(t.Admin.Id, "admin", new byte[49], null, ComponentManagerType.Admin);
                Assert.Null(io.AuthenticateUserAfterLoading(loaded, data2, wrong, t.AppKey));
                Assert.Throws<InvalidOperationException>(() => io.OpenAfterAuthentication(loaded, data2, -1));

                var service = new TestAuthentication("admin");
                // With an authentication service, ZipProjectIO asks the service for a user of the
                // loaded project's file, and the name admin succeeds.
                Assert.True(new ZipProjectIO(service).AuthenticateUserAfterLoading(loaded, data2, t.AppKey));
                Assert.Equal(t.File.FullName, service.AskedFor.FullName);
                // After a successful authentication, opening adds the non-public component to the
                // record as well.
                io.OpenAfterAuthentication(loaded, data2, -1);
                Assert.Equal(new[] { "Hidden", "Shown" }, data2.ComponentAndNetworkManager.ComponentRecord.Select(x => x.Name).OrderBy(x => x));
                // A service that answers with an unknown user name makes authentication fail.
                Assert.False(new ZipProjectIO(new TestAuthentication("nobody")).AuthenticateUserAfterLoading(loaded, data2, t.AppKey));

                ProjectTestData.Close(io, loaded);
            }
        }

        [Fact]
        public void ChildProject_IsKeptByRelativePath_AndLoadedWhenTheParentOpens()
        {
            using (var parent = new ProjectTestData())
            using (var child = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (childProject, childData) = child.Open(io);
                var shared = childData.ComponentAndNetworkManager.CreateEmptyComponent(true, true, null);
                shared.Name = "Shared";
                shared.Visibility = ComponentVisibility.Public;
                io.Save(childProject, false);
                var childId = childProject.GlobalID;
                ProjectTestData.Close(io, childProject);

                var moved = new FileInfo(Path.Combine(parent.Folder.FullName, "sub", "Child.simultan"));
                Directory.CreateDirectory(moved.DirectoryName);
                // The child file is copied into a sub folder of the parent's folder, so the parent
                // is linked to a file at another location than the child fixture's own.
                child.File.CopyTo(moved.FullName);

                var (project, _) = parent.Open(io);
                // A project cannot be added as its own child: CanAddChildProject returns null.
                Assert.Null(project.CanAddChildProject(parent.File));
                var candidate = project.CanAddChildProject(moved);
                // Adding the child marks the parent unsaved, and the same file cannot then be
                // added a second time.
                project.AddChildProject(candidate, true);
                Assert.True(project.ContainsUnsavedChanges);
                Assert.Null(project.CanAddChildProject(moved));
                io.Save(project, false);
                ProjectTestData.Close(io, project);
                // Closing the parent unloads the child project it had loaded.
                Assert.False(candidate.IsLoaded);

                var (again, _) = parent.Open(io);
                var loadedChild = Assert.Single(again.Children);
                Assert.Equal(childId, loadedChild.GlobalID);
                // The child comes back loaded but not opened, with the parent as its only parent
                // project and its public component Shared available.
                Assert.Same(again, Assert.Single(loadedChild.ParentProjects));
                Assert.Equal(new[] { "Shared" }, loadedChild.AllProjectDataManagers.ComponentAndNetworkManager.ComponentRecord.Select(x => x.Name));
                Assert.False(loadedChild.IsOpened);

                // Removing the child from the parent unloads it.
                again.RemoveChildProject(loadedChild);
                Assert.False(loadedChild.IsLoaded);
                ProjectTestData.Close(io, again);
            }
        }

        [Fact]
        public void ReferenceIntoChildProject_IsRestored_WhenTheParentOpensAgain()
        {
            using (var parent = new ProjectTestData())
            using (var child = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (childProject, childData) = child.Open(io);
                childData.ComponentAndNetworkManager.CreateEmptyComponent(true, true, null).Visibility = ComponentVisibility.Public;
                io.Save(childProject, false);
                ProjectTestData.Close(io, childProject);

                var (project, data) = parent.Open(io);
                var loadedChild = project.CanAddChildProject(child.File);
                project.AddChildProject(loadedChild, true);
                var room = data.ComponentAndNetworkManager.CreateEmptyComponent(true, true, null);
                // The reference targets the single component of the loaded child, so saving has to
                // store a link into another project.
                room.ReferencedComponents.Add(new ComponentReference(room, loadedChild.AllProjectDataManagers.ComponentAndNetworkManager.ComponentRecord.Single(), new Slot("Wall_01")));
                io.Save(project, false);
                ProjectTestData.Close(io, project);

                (project, data) = parent.Open(io);
                // After reopening, the child's component and the target of the parent's reference
                // must be the same object.
                var shared = Assert.Single(project.Children).AllProjectDataManagers.ComponentAndNetworkManager.ComponentRecord.Single();
                Assert.Same(shared, data.ComponentAndNetworkManager.ComponentRecord.Single().ReferencedComponents.Single().Reference);
                ProjectTestData.Close(io, project);
            }
        }

        [Fact]
        public void ProjectData_KeepsTheImportantParameters_WithTheirParentsAndDisplaySettings()
        {
            var parameters = new List<Parameter> { new Parameter("d", "m", 0.0, ParameterOperations.All) };
            var parents = new List<List<Component>> { new List<Component> { new Component() } };
            var display = new List<ImportantParamVis>();

            var data = new SIMULTAN.Project.ProjectData.ProjectData(new List<Component>(), null, parameters, parents, display, new List<MultiValue>());
            // ProjectData hands back the lists it was given: the tuple comparison holds for the
            // same list objects.
            Assert.Equal((parameters, parents, display), (data.ImportantParameterList, data.ImportantParameterParentList, data.ImportantParameterVisualizationList));
        }

        [Fact]
        public void Load_MissingFile_FileThatIsNoProject_AndZipWithoutMetaData_ReportTheCallersCodes()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var data = new ProjectDataManager(ComponentManagerType.Admin);

                // A file that does not exist gives ERR_FILE_NOT_FOUND_ON_OPEN.
                var missing = Assert.Throws<ProjectIOException>(() => io.Load(new FileInfo(Path.Combine(t.Folder.FullName, "none.simultan")), data));
                Assert.Equal(ProjectErrCode.ERR_FILE_NOT_FOUND_ON_OPEN, missing.Code);

                var text = new FileInfo(Path.Combine(t.Folder.FullName, "text.simultan"));
                File.WriteAllText(text.FullName, "no zip");
                // A file that is not a zip archive gives ERR_ON_FILE_OPEN.
                Assert.Equal(ProjectErrCode.ERR_ON_FILE_OPEN, Assert.Throws<ProjectIOException>(() => io.Load(text, data)).Code);

                var zip = new FileInfo(Path.Combine(t.Folder.FullName, "other.simultan"));
                using (var archive = ZipFile.Open(zip.FullName, ZipArchiveMode.Create))
                    archive.CreateEntry("readme.txt");
                // A zip without the project's meta data gives ERR_ON_FILE_OPEN as well; after all
                // three failures the fixture folder must have no subfolder, so a failing load
                // removes its unpack folder.
                Assert.Equal(ProjectErrCode.ERR_ON_FILE_OPEN, Assert.Throws<ProjectIOException>(() => io.Load(zip, data)).Code);

                // no unpack folder is left behind
                Assert.Empty(t.Folder.GetDirectories());
            }
        }

        [Fact]
        public void SaveAs_ToReadOnlyOrLockedTarget_ReportsOpenError_AndKeepsTheTarget()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);
                var target = new FileInfo(Path.Combine(t.Folder.FullName, "Copy.simultan"));
                File.WriteAllText(target.FullName, "old");

                // A read-only target makes SaveAs fail with ERR_ON_FILE_OPEN, and the old content
                // stays.
                target.IsReadOnly = true;
                var e = Assert.Throws<ProjectIOException>(() => io.SaveAs(project, target));
                Assert.Equal(ProjectErrCode.ERR_ON_FILE_OPEN, e.Code);
                Assert.Equal("old", File.ReadAllText(target.FullName));
                target.IsReadOnly = false;

                // A stream opened with FileShare.None locks the file, and SaveAs fails the same
                // way while the stream is held.
                using (new FileStream(target.FullName, FileMode.Open, FileAccess.Read, FileShare.None))
                    Assert.Equal(ProjectErrCode.ERR_ON_FILE_OPEN, Assert.Throws<ProjectIOException>(() => io.SaveAs(project, target)).Code);

                // Once the target is writable and unlocked SaveAs succeeds, and the copy opens
                // with the same GlobalID.
                io.SaveAs(project, target);
                ProjectTestData.Close(io, project);
                var (copy, _) = t.Open(io, target);
                Assert.Equal(project.GlobalID, copy.GlobalID);
                ProjectTestData.Close(io, copy);
            }
        }

        [Fact]
        public void SaveAs_ToAnotherFolder_KeepsTheChildProjects_OfCopyAndOriginal()
        {
            using (var parent = new ProjectTestData())
            using (var child = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, _) = parent.Open(io);
                // The child is added from the child fixture's file without being opened here.
                project.AddChildProject(project.CanAddChildProject(child.File), true);
                var target = new FileInfo(Path.Combine(parent.Folder.FullName, "sub", "Copy.simultan"));
                Directory.CreateDirectory(target.DirectoryName);
                // The copy goes into a sub folder and the original is saved afterwards, so each
                // file stores its link to the child from a different location.
                io.SaveAs(project, target);
                io.Save(project, false);
                ProjectTestData.Close(io, project);

                // Both files are opened through the parent fixture and must each list the one
                // child.
                foreach (var file in new[] { target, parent.File })
                {
                    var (again, _) = parent.Open(io, file);
                    Assert.Single(again.Children);
                    ProjectTestData.Close(io, again);
                }
            }
        }

        [Fact]
        public void ExcelMappings_OfComponents_ComeBackWithTheRulesOfTheirTool()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);
                var building = data.ComponentAndNetworkManager.CreateEmptyComponent(true, true, null);
                building.Name = "Building";
                building.ContainedComponents.Add("Room_01", data.ComponentAndNetworkManager.CreateEmptyComponent(false, true, null));
                var tool = data.ExcelToolMappingManager.CreateEmpty();
                tool.InputRules.Add(ExcelMappingNode.Default_Rule(null));
                var root = ExcelMappingNode.Default_Rule(null);
                tool.InputRules.Add(root);
                // Passing root to Default_Rule makes child a child rule of root; after reload it
                // is found as the first child of the rule that root became.
                var child = ExcelMappingNode.Default_Rule(root);

                // as the mapping dialog stores them: the building and its room (at their paths) to the second rule and its child
                var rows = tool.GetMappings(new List<Component> { building }, tool.MaxLevel, tool.MaxRefLevel, long.MaxValue).mappings;
                ComponentMapping.AddComponent2ExcelMappingRule(rows[0].MappedComponent, Component2ExcelMappingDisplay.GetPath(rows, rows[0]), tool, root, true);
                ComponentMapping.AddComponent2ExcelMappingRule(rows[1].MappedComponent, Component2ExcelMappingDisplay.GetPath(rows, rows[1]), tool, child, true);

                io.Save(project, false);
                ProjectTestData.Close(io, project);

                var (again, data2) = t.Open(io);
                var tool2 = Assert.Single(data2.ExcelToolMappingManager.RegisteredTools);
                var building2 = data2.ComponentAndNetworkManager.ComponentRecord.Single(x => x.Name == "Building");
                var rows2 = tool2.GetMappings(new List<Component> { building2 }, tool2.MaxLevel, tool2.MaxRefLevel, long.MaxValue).mappings;
                // For the reloaded building the rows select the matching reloaded rules again, so
                // stored paths and rules survive saving.
                Assert.Same(tool2.InputRules[2], rows2[0].SelectedRule);
                Assert.Same(tool2.InputRules[2].Children[0], rows2[1].SelectedRule);

                ProjectTestData.Close(io, again);
            }
        }

        [Fact]
        public void CalculatorMappings_ComeBackWithTheirCalculatorAndParameterPairs()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);
                var room = Root(data.ComponentAndNetworkManager, "Room");
                var area = Param(room, "A", 12.0);
                var cost = Param(room, "Cost", 0.0);
                var calculator = Root(data.ComponentAndNetworkManager, "Calculator");
                var a = Param(calculator, "a", 0.0);
                var c = Param(calculator, "c", 0.0);
                // Room is mapped to the calculator under the name price; area feeds a, and c is
                // written back to cost.
                var mapping = ComponentMapping.CreateMappingTo(room, "price", calculator);
                mapping.InputMapping.Add(new ParameterStructure.Mapping.CalculatorParameterMapping(area, a));
                mapping.OutputMapping.Add(new ParameterStructure.Mapping.CalculatorParameterMapping(cost, c));

                io.Save(project, false);
                ProjectTestData.Close(io, project);
                var (again, data2) = t.Open(io);

                var room2 = data2.ComponentAndNetworkManager.ComponentRecord.Single(x => x.Name == "Room");
                var calculator2 = data2.ComponentAndNetworkManager.ComponentRecord.Single(x => x.Name == "Calculator");
                var mapping2 = Assert.Single(room2.CalculatorMappings);
                Assert.Equal(("price", calculator2), (mapping2.Name, mapping2.Calculator));
                // The calculator lists the reloaded Room as the component mapped to it, restored
                // from the mapping on Room.
                Assert.Equal(room2, Assert.Single(calculator2.MappedToBy));
                var input = Assert.Single(mapping2.InputMapping);
                var output = Assert.Single(mapping2.OutputMapping);
                Assert.Equal(("A", "a", "Cost", "c"), (input.DataParameter.Name, input.CalculatorParameter.Name, output.DataParameter.Name, output.CalculatorParameter.Name));
                // The parameter pairs point to reloaded parameters, and the calculator side
                // belongs to the reloaded calculator.
                Assert.Same(calculator2, output.CalculatorParameter.Component);

                ProjectTestData.Close(io, again);
            }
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
                // A calculation in a component of this project, a value field from its value
                // manager and a resource folder created in its unpack folder all count as part of
                // the project.
                Assert.True(project.IsInProject(calc) && project.IsInProject(field) && project.IsInProject(folder));

                var otherAssets = new AssetManager { WorkingDirectory = t.Folder };
                // Objects made outside the project do not count: a loose calculation, a table from
                // a separate factory and a folder from another asset manager.
                Assert.False(project.IsInProject(new Calculation("double", "x")));
                Assert.False(project.IsInProject(new MultiValueFactory().CreateValueTable(null, new List<double> { 0 }, "-",
                    new List<double> { 0 }, "-", new List<double> { 0 }, "-", new List<double> { 1 }, true, "Other")));
                Assert.False(project.IsInProject(otherAssets.AddResourceDirectory("Other", null, ComponentManagerType.Admin)));

                ProjectTestData.Close(io, project);
            }
        }
    }
}
