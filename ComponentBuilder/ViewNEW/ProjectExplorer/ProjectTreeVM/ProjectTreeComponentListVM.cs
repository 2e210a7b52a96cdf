using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.MainWindowContent;
using SIMULTAN.Project;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.Windows.Input;
using ParameterStructure.Assets;
using static SIMULTAN.Lang;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ProjectTreeVM
{
    /// <summary>
    /// Handles the control logic for the component list entry of a project
    /// </summary>
    public class ProjectTreeComponentListVM : BaseProjectTreeVM
    {
        /// <summary>
        /// The project this item belongs to
        /// </summary>
        public override Project.HierarchicalProject Project { get; }

        /// <summary>
        /// The physical directory represented by this item
        /// </summary>
        public override System.IO.DirectoryInfo Directory { get { return null; } }

        /// <summary>
        /// The name of this item
        /// </summary>
        public override string Name { get { return CM_PROJECTEXPLORER_COMPONENTLIST; } set { } }

        /// <summary>
        /// Resources contained in this item
        /// </summary>
        /// <remarks>Always null</remarks>
        public override IEnumerable<ResourceEntry> Resources { get { return null; } }

        /// <summary>
        /// If true, resources can be added to this item
        /// </summary>
        public override bool IsResourceContainer { get { return false; } }

        /// <summary>
        /// Command to open this item
        /// </summary>
        public ICommand OpenCommand { get; }

        /// <summary>
        /// If true, this item is read-only
        /// </summary>
        public override bool IsReadOnly { get { return true; } }

        /// <summary>
        /// Creates a new instance of <see cref="ProjectTreeComponentListVM"/>
        /// </summary>
        /// <param name="project">The project this ProjectTreeItem belongs to</param>
        /// <param name="controlVM">The ProjectExplorerVM</param>
        /// <param name="parent">The parent of this ProjectTreeItem</param>
        /// <param name="serviceProvider">An instance of <see cref="IServicesProvider"/></param>
        public ProjectTreeComponentListVM(Project.HierarchicalProject project, ProjectExplorerVM controlVM, BaseProjectTreeVM parent, IServicesProvider serviceProvider)
            : base(controlVM, parent, serviceProvider)
        {
            // Project is set before the command, so OnOpenCommand can use it.
            this.Project = project;

            this.OpenCommand = new LCommand(x => OnOpenCommand());
        }

        /// <summary>
        /// Opens this item
        /// </summary>
        private void OnOpenCommand()
        {
            // The content id is derived from the project, so each project gets at most one
            // component list widget.
            var editor = ServiceProvider.GetService<IEditorWidgetService>();
            string key = ReadOnlyComponentListVM.GetContentId(Project);

            var widget = editor.Find(key);

            // If no widget is open, a new read-only list is created, using the users manager of
            // the main window's current project.
            if (widget == null)
            {
                var mainWindow = ServiceProvider.GetService<MainWindowVM>();
                editor.Open(key, new ReadOnlyComponentListVM(Project, mainWindow.CurrentProject.AllProjectDataManagers.UsersManager, mainWindow, ServiceProvider));
            }
            else
                widget.IsFocused = true;
        }
    }
}
