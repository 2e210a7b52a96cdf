/*
 * Groups the meshes built for one site planner building, each stored with its own bounding box
 * under a Guid key, and keeps a merged bounding box over all of them.
 */
using HelixToolkit.Wpf.SharpDX;
using SIMULTAN.Util.Collections;
using SharpDX;
using GeometryViewer.Model.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace SitePlanner.Viewport
{
    public class BuildingVM
    {
        public ParameterStructure.SitePlanner.SitePlannerBuilding Building { get; private set; }

        /// <summary>
        /// Builds a new list from the dictionary on every read, so callers get a snapshot rather
        /// than a live view.
        /// </summary>
        public List<MeshGeometryModel3D> Meshes => GeometryModelToMesh.Values.Select(x => x.Item1).ToList();

        public List<GeometryModelData> Models { get; }

        public ObservableDictionary<Guid, (MeshGeometryModel3D, BoundingBox)> GeometryModelToMesh { get; private set; }

        public BoundingBox BoundingBoxWGS { get; private set; }

        public GeometryViewer.Model.GeometryModel GeometryModel { get; }

        public BuildingVM(ParameterStructure.SitePlanner.SitePlannerBuilding building, List<GeometryModelData> models, GeometryViewer.Model.GeometryModel geometryModel)
        {
            this.Building = building;
            this.GeometryModelToMesh = new ObservableDictionary<Guid, (MeshGeometryModel3D, BoundingBox)>();
            GeometryModelToMesh.CollectionChanged += GeometryModelToMesh_CollectionChanged;
            this.Models = models;
            this.GeometryModel = geometryModel;
        }

        /// <summary>
        /// Recomputed from scratch on every dictionary change. The first box is taken as it is,
        /// detected because the running box still has zero extent, and each later box is merged
        /// into it; an empty dictionary leaves a default, zero-sized box.
        /// </summary>
        private void GeometryModelToMesh_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BoundingBoxWGS = new BoundingBox();
            var boundingBoxes = GeometryModelToMesh.Values.Select(x => x.Item2);
            foreach (var boundingBox in boundingBoxes)
            {
                if ((BoundingBoxWGS.Maximum - BoundingBoxWGS.Minimum).IsZero)
                    BoundingBoxWGS = boundingBox;
                else
                    BoundingBoxWGS = BoundingBox.Merge(BoundingBoxWGS, boundingBox);
            }
        }
    }
}
