using ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM;
using SIMULTAN.Exceptions;
using System.Collections.Generic;

namespace ComponentBuilder.ViewNEW.ProjectExplorer
{
    /// <summary>
    /// Defines the source (tree or list) of a command
    /// </summary>
    public enum ProjectExplorerCommandSource
    {
        /// <summary>
        /// Tells a command whether it came from the tree view or the list view.
        /// </summary>
        Tree,
        List
    }
}
