using ParameterStructure.Assets;
using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using ParameterStructure.Parameter;
using ParameterStructure.SitePlanner;
using ParameterStructure.Users;
using ParameterStructure.Values;
using SIMULTAN.DataExchange;

namespace SIMULTAN.Project.ProjectData
{
    /// <summary>
    /// Holds the data managers of one project: users, value fields, components and networks, the parameter library,
    /// Excel tools, resources and site planner data, and the communicators that connect components with geometry and with
    /// the site planner. The program creates one for the project it shows and keeps it while projects are opened and
    /// closed (<see cref="Reset"/> empties it); child projects get one of their own.
    /// </summary>
    public class ProjectDataManager
    {
        /// <summary>
        /// The role of the user the managers are created for
        /// </summary>
        public ComponentManagerType UserRole { get; }

        /// <summary>
        /// The users of the project, the logged-in user and the project's encryption key
        /// </summary>
        public UsersManager UsersManager { get; }

        /// <summary>
        /// The value fields of the project
        /// </summary>
        public MultiValueFactory ValueManager { get; }

        /// <summary>
        /// The components and networks of the project
        /// </summary>
        public ComponentFactory ComponentAndNetworkManager { get; }

        /// <summary>
        /// The parameter library of the project
        /// </summary>
        public ParameterFactory ParameterLibraryManager { get; }

        /// <summary>
        /// The Excel tools of the project
        /// </summary>
        public ExcelToolFactory ExcelToolMappingManager { get; }

        /// <summary>
        /// The resources (files and folders) of the project and their assets. The same manager the component factory uses.
        /// </summary>
        public AssetManager AssetManager => this.ComponentAndNetworkManager.GeneralAssetManager;

        /// <summary>
        /// The site planner projects and geo maps of the project
        /// </summary>
        public SitePlannerManager SitePlannerManager { get; }

        /// <summary>
        /// Connects the components with the geometry files of the project
        /// </summary>
        public ComponentGeometryExchange GeometryCommunicator { get; }

        /// <summary>
        /// Connects the components with the site planner. Created when it is first asked for (the program does so at its
        /// start, before any site planner project is opened).
        /// </summary>
        public ComponentSitePlannerExchange SitePlannerCommunicator
        {
            get
            {
                if (this.sitePlannerCommunicator == null)
                    this.sitePlannerCommunicator = new ComponentSitePlannerExchange(this.ComponentAndNetworkManager, this.SitePlannerManager);
                return this.sitePlannerCommunicator;
            }
        }
        private ComponentSitePlannerExchange sitePlannerCommunicator;

        /// <summary>
        /// Creates the managers of a project
        /// </summary>
        /// <param name="userRole">The role of the user the managers are created for</param>
        public ProjectDataManager(ComponentManagerType userRole)
        {
            this.UserRole = userRole;
            this.UsersManager = new UsersManager();
            this.ValueManager = new MultiValueFactory();
            this.ComponentAndNetworkManager = new ComponentFactory(userRole);
            this.ParameterLibraryManager = new ParameterFactory();
            this.ExcelToolMappingManager = new ExcelToolFactory();
            this.SitePlannerManager = new SitePlannerManager(this.AssetManager, this.ValueManager);

            this.GeometryCommunicator = new ComponentGeometryExchange(this.ComponentAndNetworkManager, this.AssetManager);
        }

        /// <summary>
        /// Removes all data from the managers: users, login, value fields, components, networks, parameters, Excel tools,
        /// resources and site planner data. Afterwards the managers are as after construction.
        /// </summary>
        public void Reset()
        {
            this.ComponentAndNetworkManager.ClearRecord();
            this.ValueManager.ClearRecord();
            this.ParameterLibraryManager.ClearRecord();
            this.ExcelToolMappingManager.ClearRecord();
            this.SitePlannerManager.ClearRecord();
            this.AssetManager.WorkingDirectory = null;

            this.UsersManager.CurrentUser = null;
            this.UsersManager.EncryptionKey = null;
            this.UsersManager.Users.Clear();
        }
    }
}
