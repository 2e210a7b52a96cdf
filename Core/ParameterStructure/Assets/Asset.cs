using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ParameterStructure.Assets
{
    /// <summary>
    /// Ties a resource (by its key) to components. An asset can point to a part of the resource, for example a page of a
    /// PDF file or an element of a geometry file (<see cref="ContainedObjectId"/>). Assets are created and released through
    /// <see cref="AssetManager.CreateAsset"/> and <see cref="AssetManager.RemoveAsset"/>.
    /// </summary>
    public class Asset
    {
        internal List<long> ReferencingComponentIdsList { get; } = new List<long>();

        /// <summary>
        /// The manager of the resource
        /// </summary>
        public AssetManager Manager { get; }

        /// <summary>
        /// The key of the resource
        /// </summary>
        public int ResourceKey { get; }

        /// <summary>
        /// The part of the resource (a page number, a geometry id); empty for the whole resource
        /// </summary>
        public string ContainedObjectId { get; }

        /// <summary>
        /// The resource, or null when it has been removed from the manager
        /// </summary>
        public ResourceEntry Resource => this.Manager.GetResource(this.ResourceKey);

        /// <summary>
        /// The ids of the components that reference this asset
        /// </summary>
        public ReadOnlyCollection<long> ReferencingComponentIds => this.ReferencingComponentIdsList.AsReadOnly();

        internal Asset(AssetManager manager, int resourceKey, string containedObjectId)
        {
            this.Manager = manager;
            this.ResourceKey = resourceKey;
            this.ContainedObjectId = containedObjectId ?? string.Empty;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.IsNullOrEmpty(this.ContainedObjectId) ?
                string.Format("Asset [{0}]", this.ResourceKey) :
                string.Format("Asset [{0}:{1}]", this.ResourceKey, this.ContainedObjectId);
        }
    }
}
