using GeometryViewer.Algorithms.Generation;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Model.Geometry.SimGeo;
using GeometryViewer.Model.OffsetSurface;
using SIMULTAN.DataExchange;
using SIMULTAN.Util;
using SIMULTAN.Util.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;

namespace GeometryViewer.IO
{
    /// <summary>
    /// Loads and saves geometry models in simgeo files (see <see cref="SimGeoText"/> for the format)
    /// </summary>
    public static class SimGeoIO
    {
        /// <summary>
        /// What <see cref="Save(GeometryModel, FileInfo, WriteMode)"/> writes
        /// </summary>
        public enum WriteMode
        {
            /// <summary>
            /// Only the model's own file; linked models are referenced but not saved
            /// </summary>
            NoSaveModel,
            /// <summary>
            /// The model's file and the files of all linked models (each to its own file)
            /// </summary>
            Merge,
        }

        #region Load

        /// <summary>
        /// Loads a geometry model with all models linked into it. A model that is already in <paramref name="modelStore"/> is taken
        /// from there. A loaded model is added to the store, so the caller has to remove it from the store when it is no longer used.
        /// </summary>
        /// <param name="file">The simgeo file</param>
        /// <param name="instance">The viewer the model is loaded for (gives the resource files and the offsets of faces)</param>
        /// <param name="modelStore">The store of loaded models (may be null)</param>
        /// <param name="offsetAlgorithm">The algorithm for the first computation of the offset surfaces</param>
        /// <exception cref="SimGeoFormatException">When the file is not a valid simgeo file</exception>
        public static GeometryModel Load(FileInfo file, ILoaderGeometryViewerInstance instance, IGeometryModelStore modelStore,
            OffsetAlgorithm offsetAlgorithm)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));

            if (modelStore != null && modelStore.TryGetGeometryModel(file, out var existing, true))
                return existing;

            var record = SimGeoText.Read(File.ReadAllText(file.FullName, Encoding.UTF8));

            var exchange = instance?.LoaderGeometryExchange;
            var data = new GeometryModelData(exchange as IOffsetQueryable);
            data.OffsetModel.Generator.Algorithm = offsetAlgorithm;
            Fill(data, record, modelStore);
            data.OffsetModel.Generator.Algorithm = OffsetAlgorithm.Uninitialized;

            var permissions = new OperationPermission((GeometryOperationPermissions)record.GeometryPermissions,
                (LayerOperationPermissions)record.LayerPermissions, (GeometryModelOperationPermissions)record.ModelPermissions);
            var model = new GeometryModel(record.Id, record.Name, file, permissions, data);

            // Stored before the links are loaded, so a link back to this model finds it
            modelStore?.AddGeometryModel(model);

            foreach (var link in record.Links)
            {
                var linkedFile = new FileInfo(Path.IsPathRooted(link.Path) ? link.Path : Path.Combine(file.DirectoryName, link.Path));
                if (!linkedFile.Exists)
                    continue;
                if (exchange != null && !exchange.ResourceFileExists(linkedFile))
                    exchange.AddResourceFile(linkedFile);

                var linked = Load(linkedFile, instance, modelStore, offsetAlgorithm);
                if (linked != model && !model.LinkedModels.Contains(linked))
                    model.LinkedModels.Add(linked);
            }

            return model;
        }

        /// <summary>
        /// The references <see cref="Load"/> has taken on the store, one entry per reference: the returned model, and below each model
        /// the load created itself, the models it links to. The caller gives them back with <see cref="IGeometryModelStore.RemoveGeometryModel"/>.
        /// </summary>
        /// <param name="model">The model returned by <see cref="Load"/></param>
        /// <param name="storedBefore">The models that were in the store before <see cref="Load"/> was called</param>
        /// <returns>The models, a model once per reference</returns>
        public static List<GeometryModel> LoadReferences(GeometryModel model, ICollection<GeometryModel> storedBefore)
        {
            var references = new List<GeometryModel>();
            var created = new HashSet<GeometryModel>();
            void Collect(GeometryModel m)
            {
                references.Add(m);
                // A model taken from the store, or one created earlier in the same load, was not loaded again
                if (!storedBefore.Contains(m) && created.Add(m))
                    foreach (var linked in m.LinkedModels)
                        Collect(linked);
            }
            Collect(model);
            return references;
        }

        /// <summary>
        /// Creates the layers, geometry and geo references of a record in an empty model
        /// </summary>
        internal static void Fill(GeometryModelData data, SimGeoModelRecord record, IGeometryModelStore modelStore)
        {
            data.StartBatchOperation();

            data.IsVisible = record.IsVisible;

            var layers = new Dictionary<ulong, Layer>();
            foreach (var lr in record.Layers)
            {
                var layer = new Layer(lr.Id, data, lr.Name) { IsVisible = lr.IsVisible };
                layer.Color = new DerivedColor(lr.Color.ArgbToColor());
                layers.Add(lr.Id, layer);
                if (lr.ParentId.HasValue)
                    layers[lr.ParentId.Value].Layers.Add(layer);
                else
                    data.Layers.Add(layer);
            }

            var elements = new Dictionary<ulong, BaseGeometry>();
            T Get<T>(ulong id) where T : BaseGeometry => (T)elements[id];

            // Elements are created kind by kind, so every element finds the elements it is made of
            foreach (var kind in new[] { SimGeoElementKind.Vertex, SimGeoElementKind.Edge, SimGeoElementKind.EdgeLoop, SimGeoElementKind.Polyline,
                SimGeoElementKind.Face, SimGeoElementKind.Volume, SimGeoElementKind.Proxy })
            {
                foreach (var e in record.Elements.Where(x => x.Kind == kind))
                {
                    var layer = layers[e.LayerId];
                    BaseGeometry g;
                    switch (kind)
                    {
                        case SimGeoElementKind.Vertex:
                            g = new Vertex(e.Id, layer, e.Name, new Point3D(e.Values[0], e.Values[1], e.Values[2]));
                            break;
                        case SimGeoElementKind.Edge:
                            g = new Edge(e.Id, layer, e.Name, e.Parts.Select(Get<Vertex>));
                            break;
                        case SimGeoElementKind.EdgeLoop:
                            g = new EdgeLoop(e.Id, layer, e.Name, e.Parts.Select(Get<Edge>));
                            break;
                        case SimGeoElementKind.Polyline:
                            g = new Polyline(e.Id, layer, e.Name, e.Parts.Select(Get<Edge>));
                            break;
                        case SimGeoElementKind.Face:
                            g = new Face(e.Id, layer, e.Name, Get<EdgeLoop>(e.Parts[0]),
                                e.Orientation < 0 ? GeometricOrientation.Backward : GeometricOrientation.Forward, e.Holes.Select(Get<EdgeLoop>));
                            break;
                        case SimGeoElementKind.Volume:
                            g = new Volume(e.Id, layer, e.Name, e.Parts.Select(Get<Face>));
                            break;
                        default:
                            g = new ProxyGeometry(e.Id, layer, e.Name, Get<Vertex>(e.Parts[0]), Points(e.Positions),
                                Points(e.Normals).Select(x => (Vector3D)x).ToList(), new List<int>(e.Indices))
                            {
                                Size = new Vector3D(e.Values[0], e.Values[1], e.Values[2]),
                                Rotation = new Quaternion(e.Values[3], e.Values[4], e.Values[5], e.Values[6]),
                            };
                            break;
                    }

                    g.IsVisible = e.IsVisible;
                    g.Color = new DerivedColor(e.Color.ArgbToColor(), layer, nameof(Layer.Color)) { IsFromParent = e.ColorFromParent };
                    if (e.HasParent)
                        g.Parent = new GeometryReference(e.ParentModelId, e.ParentGeometryId, e.ParentName, modelStore);
                    elements.Add(e.Id, g);
                }
            }

            foreach (var gr in record.GeoReferences)
                data.GeoReferences.Add(new GeoReference(Get<Vertex>(gr.VertexId), new Point3D(gr.Longitude, gr.Latitude, gr.Height)));

            data.EndBatchOperation();
        }

        private static List<Point3D> Points(List<double> values)
        {
            var result = new List<Point3D>(values.Count / 3);
            for (int i = 0; i + 2 < values.Count; i += 3)
                result.Add(new Point3D(values[i], values[i + 1], values[i + 2]));
            return result;
        }

        #endregion

        #region Save

        /// <summary>
        /// Saves a geometry model
        /// </summary>
        /// <param name="file">The file to write</param>
        /// <param name="mode">Whether linked models are saved as well</param>
        /// <returns>True when all files have been written, false when a file could not be written</returns>
        /// <exception cref="ModelInconsistentException">When the model refers to geometry it does not contain</exception>
        public static bool Save(GeometryModel model, FileInfo file, WriteMode mode)
        {
            return Save(model, file, mode, new HashSet<GeometryModel>());
        }

        private static bool Save(GeometryModel model, FileInfo file, WriteMode mode, HashSet<GeometryModel> saved)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));
            if (file == null)
                throw new ArgumentNullException(nameof(file));

            saved.Add(model);
            CheckConsistency(model.Geometry);
            var text = SimGeoText.Write(ToRecord(model, file));

            try
            {
                if (!file.Directory.Exists)
                    file.Directory.Create();

                // Written next to the file first, so an error does not destroy the old file
                var temporary = file.FullName + ".tmp";
                File.WriteAllText(temporary, text, new UTF8Encoding(false));
                if (File.Exists(file.FullName))
                    File.Delete(file.FullName);
                File.Move(temporary, file.FullName);
                file.Refresh();
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            bool result = true;
            if (mode == WriteMode.Merge)
            {
                foreach (var linked in model.LinkedModels)
                    if (!saved.Contains(linked) && linked.File != null)
                        result &= Save(linked, linked.File, mode, saved);
            }
            return result;
        }

        /// <summary>
        /// Converts a model into the record that is written to <paramref name="file"/>
        /// </summary>
        internal static SimGeoModelRecord ToRecord(GeometryModel model, FileInfo file)
        {
            var data = model.Geometry;
            var record = new SimGeoModelRecord
            {
                Id = model.Id,
                Name = model.Name,
                GeometryPermissions = (int)model.Permissions.GeometryPermissions,
                LayerPermissions = (int)model.Permissions.LayerPermissions,
                ModelPermissions = (int)model.Permissions.ModelPermissions,
                IsVisible = data.IsVisible,
            };

            foreach (var linked in model.LinkedModels)
                record.Links.Add(new SimGeoLinkRecord
                {
                    ModelId = linked.Id,
                    Path = linked.File == null ? "" : FileSystemNavigation.GetRelativePath(file.DirectoryName, linked.File.FullName),
                });

            foreach (var l in data.AllLayers())
                record.Layers.Add(new SimGeoLayerRecord
                {
                    Id = l.Id,
                    ParentId = l.Parent?.Id,
                    IsVisible = l.IsVisible,
                    Color = l.Color.LocalColor.ToArgb(),
                    Name = l.Name,
                });

            void Add(BaseGeometry g, SimGeoElementKind kind, Action<SimGeoElementRecord> fill)
            {
                var e = new SimGeoElementRecord
                {
                    Kind = kind,
                    Id = g.Id,
                    LayerId = g.Layer.Id,
                    IsVisible = g.IsVisible,
                    Color = g.Color.LocalColor.ToArgb(),
                    ColorFromParent = g.Color.IsFromParent && g.Color.Parent != null,
                    Name = g.Name,
                };
                if (g.Parent != null)
                {
                    e.HasParent = true;
                    e.ParentModelId = g.Parent.ModelID;
                    e.ParentGeometryId = g.Parent.GeometryID;
                    e.ParentName = g.Parent.Target?.Name ?? g.Parent.Name;
                }
                fill(e);
                record.Elements.Add(e);
            }

            foreach (var v in data.Vertices)
                Add(v, SimGeoElementKind.Vertex, e => e.Values.AddRange(new[] { v.Position.X, v.Position.Y, v.Position.Z }));
            foreach (var edge in data.Edges)
                Add(edge, SimGeoElementKind.Edge, e => e.Parts.AddRange(edge.Vertices.Select(x => x.Id)));
            foreach (var l in data.EdgeLoops)
                Add(l, SimGeoElementKind.EdgeLoop, e => e.Parts.AddRange(l.Edges.Select(x => x.Edge.Id)));
            foreach (var p in data.Polylines)
                Add(p, SimGeoElementKind.Polyline, e => e.Parts.AddRange(p.Edges.Select(x => x.Edge.Id)));
            foreach (var f in data.Faces)
                Add(f, SimGeoElementKind.Face, e =>
                {
                    e.Parts.Add(f.Boundary.Id);
                    e.Orientation = f.Orientation == GeometricOrientation.Backward ? -1 : 1;
                    e.Holes.AddRange(f.Holes.Select(x => x.Id));
                });
            foreach (var vol in data.Volumes)
                Add(vol, SimGeoElementKind.Volume, e => e.Parts.AddRange(vol.Faces.Select(x => x.Face.Id)));
            foreach (var pr in data.ProxyGeometries)
                Add(pr, SimGeoElementKind.Proxy, e =>
                {
                    e.Parts.Add(pr.Vertex.Id);
                    e.Values.AddRange(new[] { pr.Size.X, pr.Size.Y, pr.Size.Z, pr.Rotation.X, pr.Rotation.Y, pr.Rotation.Z, pr.Rotation.W });
                    e.Positions.AddRange(pr.Positions.SelectMany(x => new[] { x.X, x.Y, x.Z }));
                    e.Normals.AddRange(pr.Normals.SelectMany(x => new[] { x.X, x.Y, x.Z }));
                    e.Indices.AddRange(pr.Indices);
                });

            foreach (var gr in data.GeoReferences)
                record.GeoReferences.Add(new SimGeoGeoReferenceRecord
                {
                    VertexId = gr.Vertex.Id,
                    Longitude = gr.ReferencePoint.X,
                    Latitude = gr.ReferencePoint.Y,
                    Height = gr.ReferencePoint.Z,
                });

            return record;
        }

        /// <summary>
        /// Checks that everything the geometry of a model refers to belongs to the model
        /// </summary>
        /// <exception cref="ModelInconsistentException">When a reference leads outside of the model</exception>
        private static void CheckConsistency(GeometryModelData data)
        {
            var layers = new HashSet<Layer>(data.AllLayers());

            void Check(BaseGeometry owner, BaseGeometry part)
            {
                if (part == null || !part.IsInModel || part.ModelGeometry != data)
                    throw new ModelInconsistentException(string.Format("{0} ({1}) refers to {2}, which is not part of the model",
                        owner.Name, owner.Id, part == null ? "nothing" : part.Name + " (" + part.Id + ")"));
            }

            foreach (var g in data.Geometries)
            {
                if (!layers.Contains(g.Layer))
                    throw new ModelInconsistentException(string.Format("{0} ({1}) lies on layer {2}, which is not part of the model",
                        g.Name, g.Id, g.Layer.Name));

                switch (g)
                {
                    case Edge e:
                        foreach (var v in e.Vertices) Check(e, v);
                        break;
                    case BaseEdgeContainer c:
                        foreach (var pe in c.Edges) Check(c, pe.Edge);
                        break;
                    case Face f:
                        Check(f, f.Boundary);
                        foreach (var h in f.Holes) Check(f, h);
                        break;
                    case Volume vol:
                        foreach (var pf in vol.Faces) Check(vol, pf.Face);
                        break;
                    case ProxyGeometry p:
                        Check(p, p.Vertex);
                        break;
                }
            }

            foreach (var gr in data.GeoReferences)
            {
                if (!gr.Vertex.IsInModel || gr.Vertex.ModelGeometry != data)
                    throw new ModelInconsistentException(string.Format("A geo reference refers to {0} ({1}), which is not part of the model",
                        gr.Vertex.Name, gr.Vertex.Id));
            }
        }

        #endregion
    }
}
