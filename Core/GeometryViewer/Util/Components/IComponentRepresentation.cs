using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace GeometryViewer.Util.Components
{
    /// <summary>
    /// Handler for when a reserved parameter changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="changed_param"></param>
    public delegate void ParameterChangedEventHandler(object sender, ReservedNames changed_param);

    /// <summary>
    /// Common interface for representation of components
    /// </summary>
    public interface IComponentRepresentation : INotifyPropertyChanged
    {
        /// <summary>
        /// The Parent of this component
        /// </summary>
        IComponentRepresentation Parent { get; }

        /// <summary>
        /// The Name of this component
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The Description of this component
        /// </summary>
        string Description { get; }

        /// <summary>
        /// The Role of this component
        /// </summary>
        string Role { get; }

        /// <summary>
        /// The unique Identifier of this component
        /// </summary>
        long Id { get; }

        /// <summary>
        /// Signalling, that a <b>reserved</b> parameter changed
        /// </summary>
        event ParameterChangedEventHandler ParameterChanged;

        /// <summary>
        /// Gets the value of a reserved parameter, depending on the specific implementation.
        /// 
        /// If this component has the parameter defined, return the value of this parameter,
        /// 
        /// Otherwise, if this component has a parent, return the value of that parameter from the parent,
        /// 
        /// Otherwise if no parent exists, return an empty parameter.
        /// </summary>
        /// <param name="name"><see cref="ReservedNames"/> of the parameter</param>
        /// <returns></returns>
        double GetParameterValue(ReservedNames name);

        /// <summary>
        /// Gets the value of a specific <b>reserved</b> parameter of this component, or any parent component
        /// </summary>
        /// <param name="name"><see cref="ReservedNames"/> of the parameter</param>
        /// <returns></returns>
        double GetParameterValueAtAnyLevel(ReservedNames name);

        /// <summary>
        /// Gets the ids of all geometry element connected to the <paramref name="index_of_geometry_model"/>.
        /// 
        /// Which geometry element is connected to which index is defined in <see cref="GeometryViewer.Model.Geometry.BaseGeometry.GeometryModels"/>.
        /// </summary>
        /// <param name="index_of_geometry_model"></param>
        /// <returns></returns>
        IEnumerable<ulong> GetIdsOfConnectedGeometry(int index_of_geometry_model);

        /// <summary>
        /// Checks if the component can be connected to the <paramref name="type"/>
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        bool CanBeConnectedTo(Type type);
    }
}
