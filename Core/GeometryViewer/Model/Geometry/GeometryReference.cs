using SIMULTAN.DataExchange;
using System;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// Refers to a geometry by the id of its model and its own id, so that it can point into another (possibly not loaded) model
    /// </summary>
    public class GeometryReference
    {
        private BaseGeometry target;
        private readonly IGeometryModelStore modelStore;

        /// <summary>
        /// The id of the model that contains the geometry
        /// </summary>
        public Guid ModelID { get; }

        /// <summary>
        /// The id of the geometry within its model
        /// </summary>
        public ulong GeometryID { get; }

        /// <summary>
        /// The name of the geometry when the reference was made (used while the target is not loaded)
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The referenced geometry, or null when its model is not loaded or does not contain it
        /// </summary>
        public BaseGeometry Target
        {
            get
            {
                if (target != null && target.IsInModel)
                    return target;

                // The geometry is looked up again, e.g. after its model has been reloaded
                target = null;
                if (modelStore != null && modelStore.TryGetGeometryModel(ModelID, out var model, false))
                    target = model.Geometry.GeometryFromId(GeometryID);
                return target;
            }
        }

        /// <summary>
        /// Creates a reference from ids; the target is looked up in <paramref name="modelStore"/>
        /// </summary>
        /// <param name="modelId">The id of the model</param>
        /// <param name="geometryId">The id of the geometry</param>
        /// <param name="name">The name of the geometry</param>
        /// <param name="modelStore">The store in which the model is looked up (may be null)</param>
        public GeometryReference(Guid modelId, ulong geometryId, string name, IGeometryModelStore modelStore)
        {
            this.ModelID = modelId;
            this.GeometryID = geometryId;
            this.Name = name;
            this.modelStore = modelStore;
        }
    }
}
