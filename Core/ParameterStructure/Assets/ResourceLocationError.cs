using SIMULTAN;
using System;
using System.Collections.Generic;

namespace ParameterStructure.Assets
{
    /// <summary>
    /// Reasons why a file or folder cannot be used at its location as a resource. Several reasons can apply at once.
    /// </summary>
    [Flags]
    public enum ResourceLocationError
    {
        /// <summary>
        /// The location is fine
        /// </summary>
        None = 0,
        /// <summary>
        /// The location lies inside the folder the project unpacks its contained files to. Files there belong to the
        /// project and cannot be linked.
        /// </summary>
        InOutputFolder = 1,
        /// <summary>
        /// The location lies in none of the link folders (<see cref="AssetManager.PathsToResourceFiles"/>)
        /// </summary>
        NotUnderLinkedFolder = 2,
        /// <summary>
        /// No location was given, or it does not exist
        /// </summary>
        UnknownErr = 4,
    }

    /// <summary>
    /// Texts describing the <see cref="ResourceLocationError"/> values
    /// </summary>
    public static class ResourceLocationErrorUtils
    {
        /// <summary>
        /// Describes each error for a file that is to become a resource
        /// </summary>
        public static IReadOnlyDictionary<ResourceLocationError, string> Translation_ResourceCentric
        {
            get
            {
                return new Dictionary<ResourceLocationError, string>
                {
                    { ResourceLocationError.None, string.Empty },
                    { ResourceLocationError.InOutputFolder, Lang.CM_RESOURCE_LOCATION_ERR_RESOURCE_IN_OUTPUT_FOLDER },
                    { ResourceLocationError.NotUnderLinkedFolder, Lang.CM_RESOURCE_LOCATION_ERR_RESOURCE_NOT_UNDER_LINKED_FOLDER },
                    { ResourceLocationError.UnknownErr, Lang.CM_RESOURCE_LOCATION_ERR_UNKNOWN },
                };
            }
        }

        /// <summary>
        /// Describes each error for a folder that is to receive resources
        /// </summary>
        public static IReadOnlyDictionary<ResourceLocationError, string> Translation_FolderCentric
        {
            get
            {
                return new Dictionary<ResourceLocationError, string>
                {
                    { ResourceLocationError.None, string.Empty },
                    { ResourceLocationError.InOutputFolder, Lang.CM_RESOURCE_LOCATION_ERR_FOLDER_IN_OUTPUT_FOLDER },
                    { ResourceLocationError.NotUnderLinkedFolder, Lang.CM_RESOURCE_LOCATION_ERR_FOLDER_NOT_UNDER_LINKED_FOLDER },
                    { ResourceLocationError.UnknownErr, Lang.CM_RESOURCE_LOCATION_ERR_UNKNOWN },
                };
            }
        }
    }
}
