using ParameterStructure.Assets;
using SIMULTAN.DataExchange;

namespace SitePlanner.Services
{
    /// <summary>
    /// Entry point for opening, closing and selecting content in SitePlanner windows; a file is
    /// opened at most once, so repeated open calls reuse the existing view.
    /// </summary>
    public interface ISitePlannerService
    {
        /// <summary>
        /// Interface object to exchange information with the SitePlanner
        /// </summary>
        ComponentSitePlannerExchange SitePlannerCommunicator { get; }

        /// <summary>
        /// States whether the requested <see cref="ResourceFileEntry"/> is already opened in the SitePlanner
        /// </summary>
        /// <param name="file">File to check</param>
        /// <returns><see langword="true"/> if its already open, otherwise <see langword="false"/></returns>
        bool IsOpen(ResourceFileEntry file);

        /// <summary>
        /// Opens the given file in the SitePlanner project window. Will open a new project, if its not yet open
        /// </summary>
        /// <param name="file">File to open</param>
        /// <returns>The opened View model</returns>
        SitePlannerVM OpenSitePlannerProject(ResourceFileEntry file);

        /// <summary>
        /// Opens the given file in the SitePlanner map window. Will open a new map, if its not yet open
        /// </summary>
        /// <param name="file">File to open</param>
        /// <returns>The opened View model</returns>
        GeoReferenceMap.GeoReferenceMapVM OpenSitePlannerMap(ResourceFileEntry file);

        /// <summary>
        /// Closes the given project. Does nothing, if the project is not open.
        /// </summary>
        /// <param name="file">File to close</param>
        void CloseSitePlannerProject(ResourceFileEntry file);

        /// <summary>
        /// Closes the given map. Does nothing, if the map is not open.
        /// </summary>
        /// <param name="file">File to close</param>
        void CloseSitePlannerMap(ResourceFileEntry file);

        /// <summary>
        /// Selects a building with the given ID in all open SitePlanner windows
        /// </summary>
        /// <param name="resourceID">Resource ID of the building</param>
        /// <param name="buildingID">ID of the building within the resource</param>
        void SelectBuilding(int resourceID, ulong buildingID);
    }
}
