using ParameterStructure.Assets;
using ParameterStructure.Parameter;
using ParameterStructure.Referencing;
using ParameterStructure.Values;
using SIMULTAN.Project.ManagedData;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.Project.ProjectLoaders;
using SIMULTAN.Project.ProjectUtils;
using SIMULTAN.Util.Files;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Component = ParameterStructure.Component.Component;

namespace SIMULTAN.Project
{
    /// <summary>
    /// The kinds of projects: <see cref="HierarchicalProject"/> and the compact (one file) and distributed (a folder
    /// mirroring a server) projects derived from it
    /// </summary>
    public static partial class Project
    {
        /// <summary>
        /// A project: its data managers, the folder its files are unpacked to, its managed files, its resources and the child
        /// projects it refers to. A project goes through the steps loaded (public data readable), authenticated (a user has
        /// logged in), opened (all data read) and back through closed and unloaded; see <see cref="ZipProjectIO"/>.
        /// The resource operations of the project are in the other part of this class.
        /// </summary>
        public abstract partial class HierarchicalProject : INotifyPropertyChanged, IReferenceLocation
        {
            private bool isLoaded;
            private bool isAuthenticated;
            private bool isOpened;
            private bool containsUnsavedChanges;

            /// <summary>
            /// The global id of the project
            /// </summary>
            public Guid GlobalID => this.ManagedFiles.MetaDataEntry.DataManager.ProjectId;

            /// <summary>
            /// The name of the project
            /// </summary>
            public abstract string Name { get; }

            /// <summary>
            /// The folder the files of the project are unpacked to while it is loaded
            /// </summary>
            public DirectoryInfo ProjectUnpackFolder { get; }

            /// <summary>
            /// The data managers of the project
            /// </summary>
            public ProjectDataManager AllProjectDataManagers { get; }

            /// <summary>
            /// The files the project manages itself
            /// </summary>
            public ManagedFileCollection ManagedFiles { get; }

            /// <summary>
            /// The child projects. They are loaded (their public data is readable) while this project is open.
            /// </summary>
            public ObservableCollection<HierarchicalProject> Children { get; } = new ObservableCollection<HierarchicalProject>();

            /// <summary>
            /// The projects this project is a child of
            /// </summary>
            public List<HierarchicalProject> ParentProjects { get; } = new List<HierarchicalProject>();

            /// <summary>
            /// True while the project is unpacked and its public data is read
            /// </summary>
            public bool IsLoaded
            {
                get { return this.isLoaded; }
                internal set { this.isLoaded = value; this.NotifyPropertyChanged(nameof(IsLoaded)); }
            }

            /// <summary>
            /// True when a user of the project has logged in
            /// </summary>
            public bool IsAuthenticated
            {
                get { return this.isAuthenticated; }
                internal set { this.isAuthenticated = value; this.NotifyPropertyChanged(nameof(IsAuthenticated)); }
            }

            /// <summary>
            /// True while all data of the project is read
            /// </summary>
            public bool IsOpened
            {
                get { return this.isOpened; }
                internal set { this.isOpened = value; this.NotifyPropertyChanged(nameof(IsOpened)); }
            }

            /// <summary>
            /// True when the resources or the child projects have changed since the project was last saved
            /// </summary>
            public bool ContainsUnsavedChanges
            {
                get { return this.containsUnsavedChanges; }
                internal set { this.containsUnsavedChanges = value; this.NotifyPropertyChanged(nameof(ContainsUnsavedChanges)); }
            }

            /// <summary>
            /// The folder the paths of the child projects are relative to
            /// </summary>
            internal abstract DirectoryInfo ReferenceFolder { get; }

            /// <summary>
            /// The file other projects refer to this project by (null when there is none)
            /// </summary>
            internal abstract FileInfo ReferenceFile { get; }

            /// <inheritdoc />
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Creates a project
            /// </summary>
            /// <param name="unpackFolder">The folder the files of the project are unpacked to</param>
            /// <param name="dataManagers">The data managers of the project</param>
            /// <param name="managedFiles">The managed files of the project</param>
            protected HierarchicalProject(DirectoryInfo unpackFolder, ProjectDataManager dataManagers, ManagedFileCollection managedFiles)
            {
                this.ProjectUnpackFolder = unpackFolder ?? throw new ArgumentNullException(nameof(unpackFolder));
                this.AllProjectDataManagers = dataManagers ?? throw new ArgumentNullException(nameof(dataManagers));
                this.ManagedFiles = managedFiles ?? throw new ArgumentNullException(nameof(managedFiles));
                this.ManagedFiles.Project = this;
            }

            protected void NotifyPropertyChanged(string property)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }

            #region Components

            /// <summary>
            /// True when the component belongs to the components of this project
            /// </summary>
            public bool IsInProject(Component component)
            {
                return component != null && component.Factory == this.AllProjectDataManagers.ComponentAndNetworkManager;
            }

            /// <summary>
            /// True when the parameter belongs to a component of this project
            /// </summary>
            public bool IsInProject(Parameter parameter)
            {
                return parameter != null && this.IsInProject(parameter.Component);
            }

            /// <summary>
            /// True when the calculation belongs to a component of this project
            /// </summary>
            public bool IsInProject(Calculation calculation)
            {
                return calculation != null && this.IsInProject(calculation.Component);
            }

            /// <summary>
            /// True when the resource belongs to the assets of this project
            /// </summary>
            public bool IsInProject(ResourceEntry resource)
            {
                return resource != null && resource.Manager == this.AllProjectDataManagers.AssetManager;
            }

            /// <summary>
            /// True when the value field belongs to the value fields of this project
            /// </summary>
            /// <param name="field">The value field</param>
            public bool IsInProject(MultiValue field)
            {
                return field != null && field.Factory == this.AllProjectDataManagers.ValueManager;
            }

            #endregion

            #region Child projects

            /// <summary>
            /// Loads a project file as candidate for a child project. A file can become a child project when it is a project,
            /// is not this project, not one of its parents and not a child already.
            /// </summary>
            /// <param name="file">The project file</param>
            /// <returns>The loaded project, or null when the file cannot become a child project</returns>
            public HierarchicalProject CanAddChildProject(FileInfo file)
            {
                if (file == null || !file.Exists || this.ReferenceFile == null)
                    return null;
                if (string.Equals(file.FullName, this.ReferenceFile.FullName, StringComparison.InvariantCultureIgnoreCase))
                    return null;

                var io = new ZipProjectIO(null);
                HierarchicalProject child;
                try
                {
                    child = io.Load(file, new ProjectDataManager(this.AllProjectDataManagers.UserRole));
                }
                catch (ProjectIOException)
                {
                    return null;
                }

                if (child == null)
                    return null;
                if (child.GlobalID == this.GlobalID || this.Children.Any(x => x.GlobalID == child.GlobalID) ||
                    this.AllParents().Any(x => x.GlobalID == child.GlobalID))
                {
                    io.Unload(child);
                    return null;
                }
                return child;
            }

            /// <summary>
            /// Adds a loaded project as child project
            /// </summary>
            /// <param name="child">The child project (see <see cref="CanAddChildProject(FileInfo)"/>)</param>
            /// <param name="recordChange">True when the addition is a change of this project that has to be saved, false when the
            /// child is restored from the project's meta data</param>
            public void AddChildProject(HierarchicalProject child, bool recordChange)
            {
                if (child == null)
                    throw new ArgumentNullException(nameof(child));
                if (this.Children.Contains(child))
                    return;

                child.ParentProjects.Add(this);
                this.Children.Add(child);

                if (child.ReferenceFile != null)
                    this.ManagedFiles.MetaDataEntry.DataManager.ChildProjects[child.GlobalID] = FileSystemNavigation.GetRelativePath(this.ReferenceFolder.FullName, child.ReferenceFile.FullName);
                if (recordChange)
                    this.ContainsUnsavedChanges = true;
            }

            /// <summary>
            /// Removes a child project and unloads it
            /// </summary>
            /// <param name="child">The child project</param>
            public void RemoveChildProject(HierarchicalProject child)
            {
                if (child == null || !this.Children.Remove(child))
                    return;

                child.ParentProjects.Remove(this);
                this.ManagedFiles.MetaDataEntry.DataManager.ChildProjects.Remove(child.GlobalID);
                this.ContainsUnsavedChanges = true;

                if (child.ParentProjects.Count == 0 && child.IsLoaded)
                    new ZipProjectIO(null).Unload(child);
            }

            /// <summary>
            /// Loads the child projects listed in the meta data
            /// </summary>
            /// <param name="depth">How many levels of child projects are loaded; negative for all</param>
            internal void LoadChildProjects(int depth)
            {
                if (depth == 0)
                    return;

                foreach (var entry in this.ManagedFiles.MetaDataEntry.DataManager.ChildProjects.ToList())
                {
                    var file = new FileInfo(Path.Combine(this.ReferenceFolder.FullName, entry.Value));
                    var child = this.CanAddChildProject(file);
                    if (child == null || child.GlobalID != entry.Key)
                    {
                        if (child != null)
                            new ZipProjectIO(null).Unload(child);
                        continue;
                    }

                    this.AddChildProject(child, false);
                    child.LoadChildProjects(depth < 0 ? depth : depth - 1);
                }
            }

            /// <summary>
            /// Unloads all child projects that have no other parent
            /// </summary>
            internal void UnloadChildProjects()
            {
                foreach (var child in this.Children.ToList())
                {
                    this.Children.Remove(child);
                    child.ParentProjects.Remove(this);
                    if (child.ParentProjects.Count == 0 && child.IsLoaded)
                        new ZipProjectIO(null).Unload(child);
                }
            }

            private IEnumerable<HierarchicalProject> AllParents()
            {
                var result = new HashSet<HierarchicalProject>();
                var stack = new Stack<HierarchicalProject>(this.ParentProjects);
                while (stack.Count > 0)
                {
                    var p = stack.Pop();
                    if (result.Add(p))
                        foreach (var pp in p.ParentProjects)
                            stack.Push(pp);
                }
                return result;
            }

            #endregion

            /// <inheritdoc />
            public override string ToString()
            {
                return this.Name;
            }
        }
    }
}
