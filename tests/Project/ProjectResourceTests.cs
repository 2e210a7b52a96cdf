/*
 * Tests of project resource handling: each test makes a ProjectTestData temporary folder, opens
 * its project through a ZipProjectIO, acts on resource entries through the CompactProject and the
 * AssetManager, and then checks both the entries and the files on disk. Clashing names get
 * numbered suffixes, moves and deletes change the folders, keys survive conversions and a save and
 * reload, and assets follow or leave components. Every test ends with ProjectTestData.Close inside
 * its using block, so the project is closed before Dispose deletes the folder.
 */
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Assets;
using SIMULTAN.Project.ProjectLoaders;
using Xunit;

namespace Tests.Project
{
    public class ProjectResourceTests
    {
        [Fact]
        public void RenameMoveCopyDelete_ChangeTheResourcesAndTheirFiles()
        {
            // Dispose runs only after the Close call at the end of the block, so the project is
            // closed before its folder is deleted.
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);
                var root = project.ProjectUnpackFolder;
                // The source file is written beside the project file, and
                // CopyResourceAsContainedFileEntry copies it into root.
                var source = new FileInfo(Path.Combine(t.Folder.FullName, "plan.txt"));
                File.WriteAllText(source.FullName, "x");

                var a = (ResourceDirectoryEntry)project.CreateResourceDirIn("A", root);
                var file = project.CopyResourceAsContainedFileEntry(source, root);
                // Copying the same source into the same folder again does not overwrite; the copy
                // gets " (1)" before the extension, as asserted next.
                var second = project.CopyResourceAsContainedFileEntry(source, root);
                Assert.Equal("plan (1).txt", second.Name);

                // names of the project's own files are not free in the top folder
                Assert.False(project.CanRenameResourceEntry(file, "Project.metadxf").canRename);
                // With the default third argument the check returns the full path the entry would
                // get, and with false (next assertion) only the new name.
                var (canRename, fullName) = project.CanRenameResourceEntry(file, "renamed.txt");
                Assert.Equal((true, Path.Combine(root.FullName, "renamed.txt")), (canRename, fullName));
                Assert.Equal((true, "renamed.txt"), project.CanRenameResourceEntry(file, "renamed.txt", false));
                // The full path returned by the check is passed as the new name.
                project.RenameResourceEntry(file, fullName);
                Assert.True(File.Exists(Path.Combine(root.FullName, "renamed.txt")));

                // A move without a name clash reports (true, ""), while moving the directory A
                // into itself reports (false, "").
                Assert.Equal((true, ""), project.CanMoveResourceEntry(file, a));
                Assert.Equal((false, ""), project.CanMoveResourceEntry(a, a));
                project.MoveResourceEntry(file, a);
                Assert.True(File.Exists(Path.Combine(root.FullName, "A", "renamed.txt")));

                // A already holds renamed.txt, so the copy into A is named renamed (1).txt.
                var copy = project.CopyResource(file, a, null);
                Assert.Equal("renamed (1).txt", copy.Name);
                // With null as the target the copy keeps the plain name renamed.txt, which clashes
                // with the file in A on the next move.
                var clash = project.CopyResource(file, null, null);
                Assert.Equal("renamed.txt", clash.Name);
                // The check reports false with the next free name; (1) is taken, so it offers
                // renamed (2).txt.
                Assert.Equal((false, "renamed (2).txt"), project.CanMoveResourceEntry(clash, a));
                // The move still happens, and the sorted child names show that it used the offered
                // name.
                project.MoveResourceEntry(clash, a);
                Assert.Equal(new[] { "renamed (1).txt", "renamed (2).txt", "renamed.txt" }, a.Children.Select(x => x.Name).OrderBy(x => x));

                // Deleting A reports (true, true) and removes the directory with all three files
                // in it.
                Assert.Equal((true, true), project.DeleteResource(a));
                Assert.False(Directory.Exists(Path.Combine(root.FullName, "A")));
                // file lay inside A, so deleting it again reports (false, false).
                Assert.Equal((false, false), project.DeleteResource(file));

                ProjectTestData.Close(io, project);
            }
        }

        [Fact]
        public void ResourcesAndTheirAssets_AreKeptThroughSaveAndLoad()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);
                // The component gives the asset below a local id to point at.
                var wall = data.ComponentAndNetworkManager.CreateEmptyComponent(true, true, null);
                var folder = (ResourceDirectoryEntry)project.CreateResourceDirIn("Docs", project.ProjectUnpackFolder);
                var source = new FileInfo(Path.Combine(t.Folder.FullName, "note.txt"));
                File.WriteAllText(source.FullName, "hello");
                // The target folder is passed as a DirectoryInfo built from the entry's current
                // path.
                var note = project.CopyResourceAsContainedFileEntry(source, new DirectoryInfo(folder.CurrentFullPath));
                // The asset links the component's local id to the note's key, with "page 1" as the
                // contained object id.
                data.AssetManager.CreateAsset(wall.ID.LocalId, note.Key, "page 1");

                // The project is saved explicitly before Close so the reload sees the folder, the
                // file and the asset.
                io.Save(project, false);
                ProjectTestData.Close(io, project);
                // Open creates a fresh ProjectDataManager, so every check below reads reloaded
                // state.
                var (again, data2) = t.Open(io);

                // Only the Docs folder is at the top level, and the note is its single child.
                var folder2 = (ResourceDirectoryEntry)Assert.Single(data2.AssetManager.Resources);
                var note2 = Assert.Single(folder2.Children);
                Assert.Equal(note.Key, note2.Key);
                Assert.Equal("hello", File.ReadAllText(note2.CurrentFullPath));
                // The single component carries exactly one referenced asset, and it keeps both key
                // and object id.
                var asset = Assert.Single(Assert.Single(data2.ComponentAndNetworkManager.ComponentRecord).ReferencedAssets);
                Assert.Equal((note2.Key, "page 1"), (asset.ResourceKey, asset.ContainedObjectId));

                ProjectTestData.Close(io, again);
            }
        }

        [Fact]
        public void LinkedAndContained_ConvertIntoEachOther_KeepingKeyAndAssets()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);
                var links = t.Folder.CreateSubdirectory("links");
                var outside = new FileInfo(Path.Combine(links.FullName, "photo.jpg"));
                File.WriteAllText(outside.FullName, "image");

                // The links folder is added to PathsToResourceFiles before any file in it is
                // linked.
                data.AssetManager.PathsToResourceFiles.Add(links.FullName);

                var (linked, duplicate) = project.LinkResourceFile(outside, project.ProjectUnpackFolder, false);
                Assert.False(duplicate);
                // Linking the same file a second time returns a null entry with the duplicate flag
                // set.
                Assert.Equal((null, true), project.LinkResourceFile(outside, project.ProjectUnpackFolder, false));
                // The id 7 comes back below as the only referencing component id.
                data.AssetManager.CreateAsset(7, linked.Key, "part");

                // The contained entry keeps the linked key, and the file content is copied into
                // it.
                var contained = project.LinkedToContained((LinkedResourceFileEntry)linked);
                Assert.Equal(linked.Key, contained.Key);
                Assert.Equal("image", File.ReadAllText(contained.CurrentFullPath));
                Assert.Equal(new long[] { 7 }, Assert.Single(data.AssetManager.GetAssets(contained.Key)).ReferencingComponentIds);

                var target = links.CreateSubdirectory("moved");
                // Converting back moves the file out of the unpack folder into target while the
                // key and the asset stay.
                var back = project.ContainedToLinked(contained, target);
                Assert.Equal(linked.Key, back.Key);
                Assert.False(File.Exists(Path.Combine(project.ProjectUnpackFolder.FullName, "photo.jpg")));
                Assert.Equal(Path.Combine(target.FullName, "photo.jpg"), back.CurrentFullPath);
                Assert.Single(data.AssetManager.GetAssets(back.Key));

                ProjectTestData.Close(io, project);
            }
        }

        [Fact]
        public void ComponentsFollowTheAssetsOfReplacedResources_AndLoseThoseOfDeletedOnes()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);
                var wall = data.ComponentAndNetworkManager.CreateEmptyComponent(true, true, null);
                var source = new FileInfo(Path.Combine(t.Folder.FullName, "note.txt"));
                File.WriteAllText(source.FullName, "x");
                var note = project.CopyResourceAsContainedFileEntry(source, project.ProjectUnpackFolder);
                // The asset is attached to wall through ComponentMapping, not by creating it on
                // the AssetManager.
                ComponentMapping.AddAsset(wall, (ResourceFileEntry)note, "");
                var links = t.Folder.CreateSubdirectory("links");
                data.AssetManager.PathsToResourceFiles.Add(links.FullName);

                var linked = project.ContainedToLinked((ContainedResourceFileEntry)note, links);
                // After conversion the asset found by the new key is the same object that wall
                // references.
                Assert.Same(Assert.Single(data.AssetManager.GetAssets(linked.Key)), Assert.Single(wall.ReferencedAssets));
                // Deleting the linked resource also removes its asset from the component.
                Assert.Equal((true, true), project.DeleteResource(linked));
                Assert.Empty(wall.ReferencedAssets);

                ProjectTestData.Close(io, project);
            }
        }

        [Fact]
        public void GeometryCommunicator_AddsFilesAsResources_ContainedInsideTheProject_LinkedOutside()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);
                var exchange = data.GeometryCommunicator;

                var inside = new FileInfo(Path.Combine(project.ProjectUnpackFolder.FullName, "model.simgeo"));
                File.WriteAllText(inside.FullName, "");
                var outside = new FileInfo(Path.Combine(t.Folder.CreateSubdirectory("models").FullName, "site.simgeo"));
                File.WriteAllText(outside.FullName, "");

                // A file inside the unpack folder becomes a contained entry and one outside
                // becomes a linked entry, and each call returns the resource key.
                int insideKey = exchange.AddResourceFile(inside);
                int outsideKey = exchange.AddResourceFile(outside);
                Assert.IsType<ContainedResourceFileEntry>(data.AssetManager.GetResource(insideKey));
                Assert.IsType<LinkedResourceFileEntry>(data.AssetManager.GetResource(outsideKey));
                // Adding an already known file returns its existing key instead of a new entry.
                Assert.Equal(insideKey, exchange.AddResourceFile(inside));

                Assert.Equal(outside.FullName, exchange.GetFileFromResourceIndex(outsideKey).FullName);
                Assert.Equal(insideKey, exchange.GetResourceFileIndex(inside));
                Assert.False(exchange.ResourceFileExists(new FileInfo(Path.Combine(t.Folder.FullName, "none.simgeo"))));
                // An unknown key yields null rather than an exception.
                Assert.Null(exchange.GetFileFromResourceIndex(999));

                // the geometry files among the resources become managed geometry files
                project.RenameResourceEntry(data.AssetManager.GetResource(insideKey), "renamed.simgeo");
                // ManagedFiles lists both geometry resources and already shows the new name.
                Assert.Equal(new[] { "renamed.simgeo", "site.simgeo" }, project.ManagedFiles.GeometryEntries.Select(x => x.File.Name).OrderBy(x => x));

                ProjectTestData.Close(io, project);
            }
        }
    }
}
