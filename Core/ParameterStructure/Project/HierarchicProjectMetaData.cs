using System;
using System.Collections.Generic;

namespace ParameterStructure.Project
{
    /// <summary>
    /// The meta data of a project: its id and the child projects it refers to
    /// </summary>
    public class HierarchicProjectMetaData
    {
        /// <summary>
        /// The global id of the project
        /// </summary>
        public Guid ProjectId { get; set; }

        /// <summary>
        /// The child projects: their global id and the path of their project file relative to the folder of this project's
        /// file (or absolute when they lie on another drive)
        /// </summary>
        public Dictionary<Guid, string> ChildProjects { get; } = new Dictionary<Guid, string>();

        /// <summary>
        /// Creates the meta data of a project
        /// </summary>
        /// <param name="projectId">The global id of the project</param>
        public HierarchicProjectMetaData(Guid projectId)
        {
            this.ProjectId = projectId;
        }
    }
}
