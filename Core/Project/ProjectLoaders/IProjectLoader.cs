using ParameterStructure.Component;
using ParameterStructure.Users;
using ParameterStructure.Values;
using static SIMULTAN.Project.Project;
using SIMULTAN.Project.ProjectData;
using System.Collections.Generic;
using System.IO;

namespace SIMULTAN.Project.ProjectLoaders
{
    /// <summary>
    /// Creates, loads, authenticates, opens, saves, closes and unloads projects
    /// </summary>
    public interface IProjectLoader
    {
        /// <summary>
        /// Creates a new, empty project file with one user
        /// </summary>
        /// <param name="projectFile">The project file to create (replaced when it exists)</param>
        /// <param name="tempFolder">A folder for temporary files</param>
        /// <param name="dataManager">Data managers used while the file is written (empty afterwards)</param>
        /// <param name="encryptionKey">The application's key the user file is encrypted with</param>
        /// <param name="administrator">The first user of the project</param>
        void NewProject(FileInfo projectFile, string tempFolder, ProjectDataManager dataManager, byte[] encryptionKey, User administrator);

        /// <summary>
        /// Creates a project file from components and value fields
        /// </summary>
        /// <param name="projectFile">The project file to create (replaced when it exists)</param>
        /// <param name="valueFields">The value fields the parameters of the components point into</param>
        /// <param name="resources">Files that are added as contained resources</param>
        /// <param name="dataManager">Data managers used while the file is written (empty afterwards)</param>
        /// <param name="encryptionKey">The application's key the user file is encrypted with</param>
        /// <param name="administrator">The first user of the project</param>
        void SaveAsProject(FileInfo projectFile, IEnumerable<Component> components, IEnumerable<MultiValue> valueFields, IEnumerable<FileInfo> resources,
            ProjectDataManager dataManager, byte[] encryptionKey, User administrator);

        /// <summary>
        /// Loads a project: unpacks it and reads the data that can be read before a user has logged in
        /// </summary>
        /// <param name="dataManager">The data managers that receive the data of the project</param>
        HierarchicalProject Load(FileInfo projectFile, ProjectDataManager dataManager);

        /// <summary>
        /// Reads the users of a loaded project and lets one of them log in through the authentication service
        /// </summary>
        /// <param name="project">The loaded project</param>
        /// <param name="dataManager">The data managers of the project</param>
        /// <param name="encryptionKey">The application's key the user file is encrypted with</param>
        /// <returns>True when a user has logged in</returns>
        bool AuthenticateUserAfterLoading(HierarchicalProject project, ProjectDataManager dataManager, byte[] encryptionKey);

        /// <summary>
        /// Reads the users of a loaded project and checks the given user against them (by id and password hash)
        /// </summary>
        /// <param name="project">The loaded project</param>
        /// <param name="dataManager">The data managers of the project</param>
        /// <param name="encryptionKey">The application's key the user file is encrypted with</param>
        /// <returns>The user of the project, null when the user does not match</returns>
        User AuthenticateUserAfterLoading(HierarchicalProject project, ProjectDataManager dataManager, User user, byte[] encryptionKey);

        /// <summary>
        /// Opens an authenticated project: reads all its data and loads its child projects
        /// </summary>
        /// <param name="project">The authenticated project</param>
        /// <param name="dataManager">The data managers of the project</param>
        /// <param name="childProjectDepth">How many levels of child projects are loaded; negative for all</param>
        void OpenAfterAuthentication(HierarchicalProject project, ProjectDataManager dataManager, int childProjectDepth);

        /// <summary>
        /// Saves an open project into its file
        /// </summary>
        /// <param name="project">The open project</param>
        /// <param name="userDefinedVisibilityOn">True when the displayed components follow the user's visibility settings</param>
        void Save(HierarchicalProject project, bool userDefinedVisibilityOn);

        /// <summary>
        /// Saves an open project into another file; the project stays connected to its own file
        /// </summary>
        /// <param name="project">The open project</param>
        /// <param name="target">The file to write</param>
        void SaveAs(HierarchicalProject project, FileInfo target);

        /// <summary>
        /// Closes an open project: removes its data from the data managers (without saving)
        /// </summary>
        /// <param name="project">The open project</param>
        /// <param name="userDefinedVisibilityOn">True when the displayed components follow the user's visibility settings</param>
        /// <param name="unloadingFollows">True when the project is unloaded next; otherwise its public data is read again</param>
        void Close(HierarchicalProject project, bool userDefinedVisibilityOn, bool unloadingFollows);

        /// <summary>
        /// Unloads a project: deletes the folder it was unpacked to
        /// </summary>
        /// <param name="project">The loaded project</param>
        void Unload(HierarchicalProject project);
    }
}
