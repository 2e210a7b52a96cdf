using ParameterStructure.Assets;
using System;

namespace ParameterStructure.SitePlanner
{
    /// <summary>
    /// A reference to a file resource of a project: the id of the project and the key of the resource in its asset manager
    /// </summary>
    public class ResourceReference
    {
        /// <summary>
        /// The global id of the project the resource belongs to
        /// </summary>
        public Guid ProjectId { get; }

        /// <summary>
        /// The key of the resource in the asset manager of the project
        /// </summary>
        public int ResourceIndex { get; }

        /// <summary>
        /// The resource, null when it could not be found
        /// </summary>
        public ResourceFileEntry ResourceFile { get; }

        /// <summary>
        /// True when the resource is known and its file exists
        /// </summary>
        public bool Exists => this.ResourceFile != null && this.ResourceFile.Exists;

        /// <summary>
        /// Creates a reference to a resource
        /// </summary>
        /// <param name="projectId">The global id of the project the resource belongs to</param>
        /// <param name="resourceFile">The resource</param>
        public ResourceReference(Guid projectId, ResourceFileEntry resourceFile)
        {
            this.ProjectId = projectId;
            this.ResourceFile = resourceFile ?? throw new ArgumentNullException(nameof(resourceFile));
            this.ResourceIndex = resourceFile.Key;
        }

        /// <summary>
        /// Creates a reference from a stored project id and key, looking the resource up in an asset manager
        /// </summary>
        /// <param name="projectId">The global id of the project the resource belongs to</param>
        /// <param name="resourceIndex">The key of the resource</param>
        /// <param name="assetManager">The asset manager of the project, null when the project is not available</param>
        public ResourceReference(Guid projectId, int resourceIndex, AssetManager assetManager)
        {
            this.ProjectId = projectId;
            this.ResourceIndex = resourceIndex;
            this.ResourceFile = assetManager?.GetResource(resourceIndex) as ResourceFileEntry;
        }
    }
}
