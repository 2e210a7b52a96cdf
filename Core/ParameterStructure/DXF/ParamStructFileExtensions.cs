using System.Collections.Generic;

namespace ParameterStructure.DXF
{
    /// <summary>
    /// The file extensions (without leading '.') of the data files that a project manages itself
    /// </summary>
    public static class ParamStructFileExtensions
    {
        /// <summary>
        /// Component file of a project
        /// </summary>
        public const string FILE_EXT_COMPONENTS_PUBLIC = "codxfp";
        /// <summary>
        /// Value field (multi value) file of a project
        /// </summary>
        public const string FILE_EXT_MULTIVALUES_PUBLIC = "mvdxfp";
        /// <summary>
        /// Project meta data file
        /// </summary>
        public const string FILE_EXT_META = "metadxf";
        /// <summary>
        /// User file of a project
        /// </summary>
        public const string FILE_EXT_USERS = "simuser";

        /// <summary>
        /// Returns all extensions of files that a project manages itself (as opposed to resources added by the user)
        /// </summary>
        /// <returns>The extensions without leading '.'</returns>
        public static List<string> GetAllManagedFileExtensions()
        {
            return new List<string> { FILE_EXT_COMPONENTS_PUBLIC, FILE_EXT_MULTIVALUES_PUBLIC, FILE_EXT_META, FILE_EXT_USERS };
        }
    }
}
