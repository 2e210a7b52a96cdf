using GeometryViewer.Model.Geometry;
using System;
using System.Collections.Generic;

namespace GeometryViewer.Util.Components
{
    /// <summary>
    /// Common queries an GeometryViewer.Data should support
    /// </summary>
    public interface IComponentQueries
    {
        /// <summary>Get all components</summary>
        /// <param name="geometry_type">Type of geometry</param>
        /// <param name="connected">Show connected(true) or not connected(false) to geometry</param>
        /// <returns></returns>
        IEnumerable<IComponentRepresentation> GetComponents(Type geometry_type, bool connected);

        /// <summary>Get all components</summary>
        /// <param name="geometry_type">Type of geometry</param>
        /// <returns></returns>
        IEnumerable<IComponentRepresentation> GetAllComponents(Type geometry_type);

        /// <summary>Get all components connected to a geometry element</summary>
        /// <param name="index_of_geometry_model">Index of <see cref="GeometryViewer.Model.Geometry.BaseGeometry.GeometryModels"/></param>
        /// <param name="geometry">Geometry element to which the components are connected</param>
        /// <returns></returns>
        IEnumerable<IComponentRepresentation> GetComponentsConnectedTo(int index_of_geometry_model, BaseGeometry geometry);

        /// <summary>
        /// Get all Subcomponents of this component,
        /// 
        /// i.e. all components who have someting as Component as parent. 
        /// </summary>
        /// <param name="comp"></param>
        /// <returns></returns>
        IEnumerable<IComponentRepresentation> GetAllSubComponentsOf(IComponentRepresentation comp);

        /// <summary>
        /// Get all instances of <paramref name="parent"/>.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        IEnumerable<IComponentInstanceRepresentation> GetInstancesOF(IComponentRepresentation parent);


        /// <summary>Get all instances</summary>
        /// <param name="geometry_type">Type of geometry</param>
        /// <param name="connected">Show connected(true) or not connected(false) to geometry</param>
        /// <returns></returns>
        IEnumerable<IComponentInstanceRepresentation> GetInstances(Type geometry_type, bool connected);

        /// <summary>Get all instances</summary>
        /// <param name="geometry_type">Type of geometry</param>
        /// <returns></returns>
        IEnumerable<IComponentInstanceRepresentation> GetAllInstances(Type geometry_type);

        /// <summary>Get all instances connected to a geometry element</summary>
        /// <param name="index_of_geometry_model">Index of <see cref="GeometryViewer.Model.Geometry.BaseGeometry.GeometryModels"/></param>
        /// <param name="geometry">Geometry element to which the components are connected</param>
        /// <returns></returns>
        IEnumerable<IComponentInstanceRepresentation> GetInstancesConnectedTo(int index_of_geometry_model, BaseGeometry geometry);
        


        /// <summary>Connect a component to a geometry element</summary>
        /// <param name="component">Component to connect</param>
        /// <param name="geometry">Geometry element to connect to</param>
        /// <param name="anchor">Where to connect the geometry</param>
        void ConnectTo(IComponentRepresentation component, BaseGeometry geometry, Vertex anchor);
        
        
        /// <summary>Connect component instance to a geometry element</summary>
        /// <param name="instance">Component to connect</param>
        /// <param name="geometry">Geometry element to connect to</param>
        /// <param name="anchor">Where to connect the geometry. Whole geometry for <c>null</c></param>
        void ConnectTo(IComponentInstanceRepresentation instance, BaseGeometry geometry, Vertex anchor);

        /// <summary>
        /// Selects the component in the window that displays the creole tree
        /// </summary>
        /// <param name="representation"></param>
        void DisplayComponent(IComponentRepresentation representation);

        /// <summary>
        /// Select the component instance in the window that displays the creole tree
        /// </summary>
        /// <param name="representation"></param>
        void DisplayInstance(IComponentInstanceRepresentation representation);
    }
}
