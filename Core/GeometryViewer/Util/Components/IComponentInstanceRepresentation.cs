using GeometryViewer.Model.Geometry;
using System;
using System.ComponentModel;

namespace GeometryViewer.Util.Components
{
    /// <summary>
    /// Connection types between geometry and components
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Members take implicit values from their order, so ASSET is 0 and CONTAINED_IN is 7.
        /// Inserting or reordering members shifts every later value, so any stored or serialized
        /// integer would then map to a different connection type. Append new kinds after
        /// CONTAINED_IN instead.
        /// </summary>
        ASSET,
        DESCRIBES_HIERARCHY,
        /// <summary>
        /// The four DESCRIBES_ kinds run from 3D down to 0D in consecutive values (2 to 5). Code
        /// that tests for a range of these values depends on this order.
        /// </summary>
        DESCRIBES_3D,
        DESCRIBES_2D,
        DESCRIBES_1D,
        DESCRIBES_0D,
        /// <summary>
        /// ALIGNED_WITH and CONTAINED_IN describe a relation to a geometry element, not a
        /// description of it.
        /// </summary>
        ALIGNED_WITH,
        CONTAINED_IN
    }

    /// <summary>
    /// Common interface for representations of component instances
    /// </summary>
    public interface IComponentInstanceRepresentation : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The component this instance is a copy of
        /// </summary>
        IComponentRepresentation OfComponent { get; }

        /// <summary>
        /// Unique identifier of the instance
        /// </summary>
        long Id { get; }

        /// <summary>
        /// The Name of the instance
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Signalling, that a <b>persistent</b> reserved parameter changed
        /// </summary>
        event ParameterChangedEventHandler PersistentParameterChanged;

        /// <summary>
        /// Signalling, that a <b>transient</b> reserved parameter changed
        /// </summary>
        event ParameterChangedEventHandler TransientParameterChanged;

        /// <summary>
        /// Gets the value of a persistent parameter, depending on the specific implementation.
        /// 
        /// If Instance has an override of this parameter, return this value,
        /// 
        /// Otherwise if Instance.OfComponent exists, return the value for that,
        /// otherwise return an empty parameter.
        /// </summary>
        /// <param name="name"><see cref="ReservedNames"/> of the parameter</param>
        /// <returns></returns>
        double GetParameterValuePersistent(ReservedNames name);

        /// <summary>
        /// Gets the value of a transient parameter, depending on the specific implementation.
        /// 
        /// If Instance has an override of this parameter, return this value,
        /// 
        /// Otherwise if Instance.OfComponent exists, return the value for that,
        /// otherwise return an empty parameter.
        /// </summary>
        /// <param name="name"><see cref="ReservedNames"/> of the parameter</param>
        /// <returns></returns>
        double GetParameterValueTransient(ReservedNames name);

        /// <summary>
        /// Gets the id of this component connected to a geometry element
        /// </summary>
        /// <param name="index_of_geometry_model">The index of <see cref="GeometryViewer.Model.Geometry.BaseGeometry.GeometryModels"/> of the connecting geometry element</param>
        /// <returns></returns>
        ulong GetIdOfConnectedGeometry(int index_of_geometry_model);

        /// <summary>
        /// Checks if the instance can be connected to the <paramref name="type"/>
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        bool CanBeConnectedTo(Type type);
    }
}
