using ParameterStructure.Assets;
using ParameterStructure.Component;
using ParameterStructure.FlowNetworks;
using ParameterStructure.Parameter;
using ParameterStructure.Values;
using SIMULTAN.UI.Filters;
using SIMULTAN.Util.ElevationProvider;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SIMULTAN.UI.Services
{
    /// <summary>
    /// Decides which value fields are offered for selection
    /// </summary>
    public interface IValueFieldFilter
    {
        /// <summary>
        /// Returns true when the value field passes the filter
        /// </summary>
        /// <param name="valueField">The value field to test</param>
        bool Filter(MultiValue valueField);
    }

    /// <summary>
    /// Lets the user pick a value field
    /// </summary>
    public interface IValueFieldSelectionService
    {
        /// <summary>
        /// Shows the value fields that pass the filter and returns the selected one
        /// </summary>
        /// <param name="filter">Decides which fields are offered</param>
        /// <param name="owner">The owner window, or null for the default owner</param>
        /// <returns>The selected value field, or null when the user has cancelled</returns>
        MultiValue SelectValueField(IValueFieldFilter filter, Window owner = null);
    }

    /// <summary>
    /// Lets the user pick components and parameters
    /// </summary>
    public interface IComponentSelectionService
    {
        /// <summary>
        /// Asks the user for a component
        /// </summary>
        /// <param name="filters">Filters a component has to pass to be selectable, or null</param>
        /// <param name="currentComponent">The component that is selected when the dialog opens, or null</param>
        /// <param name="owner">The owner window, or null for the default owner</param>
        /// <returns>The selected component, or null when the user has cancelled</returns>
        Component SelectComponent(IEnumerable<IFilter<Component>> filters, Component currentComponent = null, Window owner = null);

        /// <summary>
        /// Asks the user for a parameter
        /// </summary>
        /// <param name="filters">Filters a parameter has to pass to be selectable, or null</param>
        /// <param name="currentParameter">The parameter that is selected when the dialog opens, or null</param>
        /// <param name="owner">The owner window, or null for the default owner</param>
        /// <returns>The selected parameter, or null when the user has cancelled</returns>
        Parameter SelectParameter(IEnumerable<IFilter<Parameter>> filters, Parameter currentParameter = null, Window owner = null);
    }

    /// <summary>
    /// Lets the user pick a network
    /// </summary>
    public interface INetworkSelectionService
    {
        /// <summary>
        /// Asks the user for a network
        /// </summary>
        /// <param name="filters">Filters a network has to pass to be selectable, or null</param>
        /// <param name="currentNetwork">The network that is selected when the dialog opens, or null</param>
        /// <param name="owner">The owner window, or null for the default owner</param>
        /// <returns>The selected network, or null when the user has cancelled</returns>
        FlowNetwork SelectNetwork(IEnumerable<IFilter<FlowNetwork>> filters = null, FlowNetwork currentNetwork = null, Window owner = null);
    }

    /// <summary>
    /// Jumps to model objects in the open views
    /// </summary>
    public interface IJumpToService
    {
        /// <summary>
        /// Shows and selects a component in a component list
        /// </summary>
        /// <param name="component">The component to jump to</param>
        void JumpTo(Component component);
    }

    /// <summary>
    /// Access to the resources of the open project
    /// </summary>
    public interface IProjectService
    {
        /// <summary>
        /// Asks the user for one resource file of the project
        /// </summary>
        /// <param name="title">Title of the dialog</param>
        /// <param name="filter">File filter in the format of the file dialogs</param>
        /// <param name="owner">The owner window, or null for the main window</param>
        /// <returns>The selected resource, or null when the user has cancelled</returns>
        ResourceFileEntry OpenFile(string title, string filter, Window owner = null);

        /// <summary>
        /// Asks the user for several resource files of the project
        /// </summary>
        /// <param name="title">Title of the dialog</param>
        /// <param name="filter">File filter in the format of the file dialogs</param>
        /// <param name="owner">The owner window, or null for the main window</param>
        /// <returns>The selected resources, or null when the user has cancelled</returns>
        List<ResourceFileEntry> OpenFiles(string title, string filter, Window owner = null);

        /// <summary>
        /// Saves the project
        /// </summary>
        /// <returns>True when the project has been saved</returns>
        bool Save();
    }

    /// <summary>
    /// Gives access to the asset managers of the open project and its child projects
    /// </summary>
    public interface IAssetManagerService
    {
        /// <summary>
        /// The global id of the open project
        /// </summary>
        Guid CurrentProjectGuid { get; }

        /// <summary>
        /// Returns the asset manager of a project
        /// </summary>
        /// <param name="projectId">Global id of the project</param>
        /// <returns>The asset manager, or null when no project with this id is open</returns>
        AssetManager GetAssetManager(Guid projectId);
    }

    /// <summary>
    /// Gives access to the elevation providers that are loaded
    /// </summary>
    public interface IElevationProviderService
    {
        /// <summary>
        /// The providers that return the elevation of single points
        /// </summary>
        IEnumerable<IElevationProvider> ElevationProviders { get; }

        /// <summary>
        /// The providers that return the elevation of many points at once
        /// </summary>
        IEnumerable<IBulkElevationProvider> BulkElevationProviders { get; }
    }
}
