using GeometryViewer.Model.CommunicationTransfer;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Model.OffsetSurface;
using SIMULTAN.DataExchange.Networks;
using SimComponent = ParameterStructure.Component.Component;
using System.Collections.Generic;

namespace SIMULTAN.DataExchange
{
    /// <summary>
    /// Handler for <see cref="IComponentGeometryExchange.AssociationChanged"/>
    /// </summary>
    /// <param name="sender">The exchange</param>
    /// <param name="affectedGeometry">The geometry whose associated components have changed</param>
    public delegate void AssociationChangedEventHandler(object sender, IEnumerable<BaseGeometry> affectedGeometry);

    /// <summary>
    /// The exchange between geometry and components: which components are associated with which geometry, the offsets of faces
    /// (e.g. wall thickness) and the resource files geometry is loaded from
    /// </summary>
    public interface IComponentGeometryExchange : ILoaderGeometryExchange, IOffsetQueryable
    {
        /// <summary>
        /// The components associated with a geometry
        /// </summary>
        IEnumerable<SimComponent> GetComponents(BaseGeometry geometry);

        /// <summary>
        /// Associates a component with a geometry
        /// </summary>
        void Associate(SimComponent component, BaseGeometry geometry);

        /// <summary>
        /// Removes the association of a component with a geometry
        /// </summary>
        void Disassociate(SimComponent component, BaseGeometry geometry);

        /// <summary>
        /// Connects networks with the geometry files that show them (null when there are no networks)
        /// </summary>
        INetworkGeometryExchange NetworkCommunicator { get; }

        /// <summary>
        /// Raised when components have been associated with or removed from geometry
        /// </summary>
        event AssociationChangedEventHandler AssociationChanged;
    }
}
