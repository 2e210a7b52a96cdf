/*
 * Checks how the asset manager keeps resource files and folders on disk. Each test gets a fresh
 * temporary root holding an "unpacked" folder, used as the manager's working directory, and a
 * "links" folder for linked files; Dispose deletes the whole root. Contained resources are created
 * inside the working directory and move on disk when renamed. Linked resources are found through
 * the registered link folders by their relative path, and they go missing or turn up again as
 * files and link folders change. Removing a folder entry also removes its entries and their
 * assets.
 */
using ParameterStructure.Assets;
using ParameterStructure.Component;
using Xunit;

namespace Tests.Project
{
    public class AssetTests : IDisposable
    {
        private readonly DirectoryInfo root;
        private readonly DirectoryInfo working;
        private readonly DirectoryInfo links;
        private readonly AssetManager manager;

        public AssetTests()
        {
            // A new GUID in the folder name gives every test instance its own root, so runs never
            // share files.
            root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "assets-" + Guid.NewGuid().ToString("N")));
            working = root.CreateSubdirectory("unpacked");
            links = root.CreateSubdirectory("links");
            // links lies outside the working directory, so it can be registered as a link folder,
            // which the working directory itself cannot.
            manager = new AssetManager { WorkingDirectory = working };
        }

        public void Dispose()
        {
            // The recursive delete removes everything the test created, including files written
            // through the manager.
            root.Delete(true);
        }

        /// <summary>
        /// Writes a one-character file so the path exists on disk (an existing file of that name is
        /// overwritten) and returns its FileInfo.
        /// </summary>
        private static FileInfo Touch(DirectoryInfo dir, string name)
        {
            var path = Path.Combine(dir.FullName, name);
            File.WriteAllText(path, "x");
            return new FileInfo(path);
        }

        [Fact]
        public void ContainedFilesAndDirectories_LiveInTheWorkingDirectory_AndMoveOnDiskWhenRenamed()
        {
            // A resource directory with no parent is created directly under the working directory.
            var folder = manager.AddResourceDirectory("plans", null, ComponentManagerType.Admin);
            Assert.True(Directory.Exists(Path.Combine(working.FullName, "plans")));

            // The file must already lie in the folder's current path; its relative path is then
            // taken from the working directory.
            var file = manager.AddContainedResourceFile(Touch(new DirectoryInfo(folder.CurrentFullPath), "a.pdf"), folder, ComponentManagerType.Admin);
            Assert.Equal(Path.Combine("plans", "a.pdf"), file.CurrentRelativePath);

            // Renaming the folder entry renames the folder on disk, and the file entry still
            // resolves to an existing file afterwards.
            manager.RenameResourceEntry(folder, "drawings");
            Assert.True(File.Exists(Path.Combine(working.FullName, "drawings", "a.pdf")));
            Assert.True(file.Exists);
            // A name containing a path separator is refused.
            Assert.False(manager.CanRenameResourceEntry(file, "bad/name.pdf"));
        }

        [Fact]
        public void LinkedFiles_AreFoundThroughTheLinkFolders_AndAMissingFileIsReported()
        {
            var sub = links.CreateSubdirectory("models");
            var external = Touch(sub, "house.simgeo");

            // Before any link folder is registered the file cannot be linked, and
            // AddLinkedResourceFile throws instead of returning an error.
            Assert.Equal(ResourceLocationError.NotUnderLinkedFolder, manager.CanLinkAsResource(external));
            Assert.Throws<ArgumentException>(() => manager.AddLinkedResourceFile(external, null, ComponentManagerType.Admin));
            // The errors are flags: a file inside the working directory gets both the
            // output-folder flag and the not-under-link-folder flag.
            Assert.Equal(ResourceLocationError.InOutputFolder | ResourceLocationError.NotUnderLinkedFolder, manager.CanLinkAsResource(Touch(working, "in.txt")));

            Assert.True(manager.PathsToResourceFiles.Add(links.FullName));
            int refused = 0;
            manager.PathsToResourceFiles.AttemptedToAddInadmissible += (s, i, item) => refused++;
            // A folder inside an already registered link folder, and the working directory, are
            // both inadmissible: Add returns false and raises AttemptedToAddInadmissible once for
            // each, so refused reaches 2 and one folder remains.
            Assert.False(manager.PathsToResourceFiles.Add(sub.FullName));
            Assert.False(manager.PathsToResourceFiles.Add(working.FullName));
            Assert.Equal(2, refused);
            Assert.Single(manager.PathsToResourceFiles);

            var linked = manager.AddLinkedResourceFile(external, null, ComponentManagerType.Admin);
            // The relative path is taken from the link folder that contains the file, here
            // models/house.simgeo under links.
            Assert.Equal(Path.Combine("models", "house.simgeo"), linked.CurrentRelativePath);
            Assert.Equal(external.FullName, linked.CurrentFullPath);
            Assert.True(linked.Exists);

            var changed = new List<string>();
            linked.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            external.Delete();
            // Once the file is deleted from disk, the entry reports that it is missing and gives
            // UnknownPath, but it stays in Resources.
            Assert.False(linked.Exists);
            Assert.Equal(ResourceEntry.UnknownPath, linked.CurrentFullPath);
            Assert.Contains(manager.Resources, x => !x.Exists);

            // The same relative path under another link folder is found again
            var moved = root.CreateSubdirectory("moved");
            Touch(moved.CreateSubdirectory("models"), "house.simgeo");
            // A newly registered link folder holding the same relative path makes the entry
            // resolve there, and a PropertyChanged for Exists is raised.
            manager.PathsToResourceFiles.Add(moved.FullName);
            Assert.True(linked.Exists);
            Assert.Contains(nameof(ResourceEntry.Exists), changed);
        }

        [Fact]
        public void RemovingAFolder_RemovesItsEntriesAndAssets_AndDeletesContainedFilesOnRequest()
        {
            var folder = manager.AddResourceDirectory("docs", null, ComponentManagerType.Admin);
            var file = manager.AddContainedResourceFile(Touch(new DirectoryInfo(folder.CurrentFullPath), "spec.pdf"), folder, ComponentManagerType.Admin);

            // A second CreateAsset call for the same key and the same "3", with another first
            // argument, returns the existing asset; RemoveAsset with 7 then returns true, yet one
            // asset is still listed for the key.
            var asset = manager.CreateAsset(7, file.Key, "3");
            Assert.Same(asset, manager.CreateAsset(8, file.Key, "3"));
            Assert.Same(file, asset.Resource);
            Assert.True(manager.RemoveAsset(asset, 7));
            Assert.Single(manager.GetAssets(file.Key));

            // Removing the folder with the flag set removes the file entry, detaches the asset
            // from its resource, drops every asset of that key and deletes the folder on disk.
            Assert.True(manager.RemoveResourceEntry(folder, true));
            Assert.Null(manager.GetResource(file.Key));
            Assert.Null(asset.Resource);
            Assert.Empty(manager.GetAssets(file.Key));
            Assert.Empty(manager.Resources);
            Assert.False(Directory.Exists(Path.Combine(working.FullName, "docs")));
        }
    }
}
