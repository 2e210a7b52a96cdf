/*
 * Stores a project's id, child projects and resource tree with their assets as XML, and separately
 * the list of public resource paths. Save builds one XML tree from the hierarchic meta data and
 * from the asset manager reached through the owner, then hands it to XmlFileIO.Write. Load reads
 * it back through XmlFileIO.Read: it clears the child projects before refilling them, rebuilds the
 * resources recursively, and then rebuilds the assets, which name a resource only by its key. The
 * public paths class writes one element per path and adds each path back on load.
 */
using ParameterStructure.Assets;
using ParameterStructure.Component;
using ParameterStructure.Project;
using SIMULTAN.Project.ProjectUtils;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SIMULTAN.Project.ManagedData
{
    /// <summary>
    /// The meta data file of a project (extension metadxf): the project id, the child projects, and the resources of the
    /// project with their assets. It is read when the project is loaded, before any user has logged in.
    /// </summary>
    public class ManagedMetaData : ManagedDataFile<HierarchicProjectMetaData>
    {
        /// <summary>
        /// Root element name that XmlFileIO.Read checks before Load parses anything.
        /// </summary>
        internal const string RootName = "Project";

        public ManagedMetaData(ManagedFileCollection owner, FileInfo file, HierarchicProjectMetaData dataManager)
            : base(owner, file, dataManager) { }

        /// <inheritdoc />
        internal override void Save()
        {
            var assets = this.Owner.DataManagers.AssetManager;
            // Layout: a Project root with Id, one Child per child project (Id, Path), a Resources
            // element with nested Directory/Linked/Contained entries, and an Assets element with
            // one Asset per asset listing the ids of its referencing components. A null
            // ContainedObjectId is written as an empty string, so it loads back as "" rather than
            // null.
            var root = new XElement(RootName,
                new XAttribute("Id", this.DataManager.ProjectId),
                this.DataManager.ChildProjects.Select(x => new XElement("Child", new XAttribute("Id", x.Key), new XAttribute("Path", x.Value))),
                new XElement("Resources", assets.Resources.Select(ResourceToXml)),
                new XElement("Assets", assets.Assets.Select(a => new XElement("Asset",
                    new XAttribute("Resource", a.ResourceKey),
                    new XAttribute("Object", a.ContainedObjectId ?? string.Empty),
                    a.ReferencingComponentIds.Select(c => new XElement("Component", new XAttribute("Id", c)))))));
            XmlFileIO.Write(this.File, root);
        }

        /// <inheritdoc />
        internal override void Load()
        {
            var root = XmlFileIO.Read(this.File, RootName);
            var assets = this.Owner.DataManagers.AssetManager;
            try
            {
                // A missing Id yields Guid.Empty; a malformed one throws FormatException, which
                // the catch below wraps.
                this.DataManager.ProjectId = XmlFileIO.AttrGuid(root, "Id");
                // Clearing first makes a reload replace the child projects instead of merging
                // them; if a child Id repeats, its last Path wins.
                this.DataManager.ChildProjects.Clear();
                foreach (var child in root.Elements("Child"))
                    this.DataManager.ChildProjects[XmlFileIO.AttrGuid(child, "Id")] = XmlFileIO.Attr(child, "Path");

                var resources = root.Element("Resources");
                // A missing Resources or Assets element is read as empty.
                if (resources != null)
                    foreach (var entry in resources.Elements())
                        this.ResourceFromXml(entry, null, assets);

                var assetElements = root.Element("Assets");
                if (assetElements != null)
                {
                    foreach (var asset in assetElements.Elements("Asset"))
                    {
                        // A missing Resource attribute gives key 0.
                        int key = XmlFileIO.AttrInt(asset, "Resource");
                        string objectId = XmlFileIO.Attr(asset, "Object");
                        // One asset is created per Component child, so an Asset element without
                        // Component children creates nothing.
                        foreach (var component in asset.Elements("Component"))
                            assets.CreateAsset(XmlFileIO.AttrLong(component, "Id"), key, objectId);
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidOperationException)
            {
                // Wraps parse and argument errors from the reads above; errors from Read occur
                // before the try and are already ProjectIOException. Entries added before the
                // failure stay in the managers.
                throw new ProjectIOException(this.File.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }
        }

        private static XElement ResourceToXml(ResourceEntry entry)
        {
            XElement element;
            // Directory is checked first, then Linked, and every other entry type is written as
            // Contained; the element name is what ResourceFromXml switches on.
            if (entry is ResourceDirectoryEntry dir)
                element = new XElement("Directory", dir.Children.Select(ResourceToXml));
            else if (entry is LinkedResourceFileEntry linked)
                element = new XElement("Linked", new XAttribute("Path", linked.RelativePath ?? string.Empty));
            else
                element = new XElement("Contained");

            // XAttribute writes the enum values by their names, which AttrEnum parses back.
            element.Add(new XAttribute("Key", entry.Key),
                new XAttribute("Name", entry.Name ?? string.Empty),
                new XAttribute("Visibility", entry.Visibility),
                new XAttribute("User", entry.UserWithWritingAccess));
            return element;
        }

        private void ResourceFromXml(XElement element, ResourceDirectoryEntry parent, AssetManager assets)
        {
            // A missing Key falls back to -1, unlike the other integer reads, which fall back to
            // 0.
            int key = XmlFileIO.AttrInt(element, "Key", -1);
            string name = XmlFileIO.Attr(element, "Name");
            // A missing User falls back to Admin, and a missing Visibility falls back to Hidden.
            var user = XmlFileIO.AttrEnum(element, "User", ComponentManagerType.Admin);

            ResourceEntry entry;
            switch (element.Name.LocalName)
            {
                case "Directory":
                    // The directory is added before its children so that each child gets it as
                    // parent; the recursion depth follows the nesting in the file.
                    var dir = assets.AddResourceDirectory(name, parent, user, key);
                    foreach (var child in element.Elements())
                        this.ResourceFromXml(child, dir, assets);
                    entry = dir;
                    break;
                case "Linked":
                    entry = assets.AddLinkedResourceFile(name, XmlFileIO.Attr(element, "Path"), parent, user, key);
                    break;
                case "Contained":
                    // Contained files have no stored path. Their file is the entry name joined to
                    // the parent's current path, or to the asset manager's working directory at
                    // top level.
                    var folder = parent == null ? assets.WorkingDirectory.FullName : parent.CurrentFullPath;
                    entry = assets.AddContainedResourceFile(new FileInfo(Path.Combine(folder, name)), parent, user, key);
                    break;
                default:
                    // Ends the whole Load, which turns this into a ProjectIOException.
                    throw new FormatException(string.Format("Unknown resource type \"{0}\"", element.Name.LocalName));
            }
            // Set after the entry is added, and for a directory after all its children are read.
            entry.Visibility = XmlFileIO.AttrEnum(element, "Visibility", ComponentVisibility.Hidden);
        }
    }

    /// <summary>
    /// The public paths file of a project (extension ppaths): the folders linked resources are looked up in.
    /// It is read when the project is loaded, before any user has logged in.
    /// </summary>
    public class ManagedPublicPathsFile : ManagedDataFile<AssetManager>
    {
        internal const string RootName = "PublicPaths";

        public ManagedPublicPathsFile(ManagedFileCollection owner, FileInfo file, AssetManager dataManager)
            : base(owner, file, dataManager) { }

        /// <inheritdoc />
        internal override void Save()
        {
            // One Path element per path, in the collection's order.
            XmlFileIO.Write(this.File, new XElement(RootName, this.DataManager.PathsToResourceFiles.Select(x => new XElement("Path", x))));
        }

        /// <inheritdoc />
        internal override void Load()
        {
            var root = XmlFileIO.Read(this.File, RootName);
            // Paths are added to what the collection already holds; it is not cleared first.
            foreach (var path in root.Elements("Path"))
                this.DataManager.PathsToResourceFiles.Add(path.Value);
        }

        /// <summary>
        /// The file name of the public paths file for a project file
        /// </summary>
        /// <returns>The name of the project file with <see cref="FileUtils.PUBLIC_PROJECT_PATHS_SUFFIX"/> and
        /// <see cref="FileUtils.PUBLIC_PROJECT_PATHS_EXTENSION"/></returns>
        public static string FileNameFor(FileInfo projectFile)
        {
            // For "House.simultan" the result is "House", then the suffix, a dot and the
            // extension.
            return Path.GetFileNameWithoutExtension(projectFile.Name) + FileUtils.PUBLIC_PROJECT_PATHS_SUFFIX + "." + FileUtils.PUBLIC_PROJECT_PATHS_EXTENSION;
        }
    }
}
