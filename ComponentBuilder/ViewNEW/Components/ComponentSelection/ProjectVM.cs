namespace ComponentBuilder.ViewNEW.Components.ComponentSelection {
    using SIMULTAN.UI.Controls;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using static SIMULTAN.Project.Project;

    /// <summary>
    /// Represents a rootproject in the <see cref="ComponentSelectionDialog"/>
    /// </summary>
    public class ProjectVM : BaseTreeViewItemVM {
        /// <summary>
        /// The underlying root project
        /// </summary>
        public HierarchicalProject Project { get; }

        /// <summary>
        /// The name of the project
        /// </summary>
        public string Name => this.Project.Name;

        /// <summary>
        /// The child projects
        /// </summary>
        public List<ProjectVM> ChildProjects { get; }

        /// <summary>
        /// The tree shows the child projects as the children of this node.
        /// </summary>
        public override IEnumerable Children => ChildProjects;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="project">The underlying root project</param>
        public ProjectVM(HierarchicalProject project) {
            this.Project = project;
            // The whole child hierarchy is wrapped eagerly and recursively when the object is
            // created, so later changes to the project children are not reflected.
            this.ChildProjects = project.Children.Select(x => new ProjectVM(x)).ToList();
        }

    }
}
