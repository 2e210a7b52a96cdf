using BruTile;
using GeometryViewer;
using GeometryViewer.Algorithms.Generation;
using GeometryViewer.IO;
using GeometryViewer.Model;
using HelixToolkit.Wpf.SharpDX;
using MathNet.Numerics.LinearAlgebra;
using ParameterStructure.SitePlanner;
using SharpDX;
using SIMULTAN.DataExchange;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Services;
using SitePlanner.Algorithms;
using SitePlanner.Viewport.DynamicTiles;
using SitePlanner.Viewport.Materials;
using SitePlanner.Viewport.Operations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using MeshGeometry3D = HelixToolkit.Wpf.SharpDX.MeshGeometry3D;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;
using PerspectiveCamera = HelixToolkit.Wpf.SharpDX.PerspectiveCamera;
using DiffuseMaterial = HelixToolkit.Wpf.SharpDX.DiffuseMaterial;

namespace SitePlanner.Viewport
{
    /// <summary>
    /// View model of the site planner viewport: places the buildings (geometry models positioned by their geo
    /// references), the geo-referenced maps and the map tiles of the surroundings in a local frame around the site,
    /// handles selection, camera panning, value mapping colours and the move/rotate operations.
    /// World space (WS) is a <see cref="LocalGeoFrame"/>: X east, Y up, Z south, in meters. WGS positions are
    /// (longitude, latitude, height).
    /// </summary>
    public class SitePlannerViewportWidgetVM : ServiceProviderVM
    {
        /// <summary>
        /// Key of the property editor groups filled by the site planner
        /// </summary>
        public const string SITEPLANNER_KEY = "SitePlanner";

        /// <summary>
        /// What the right mouse button does in the viewport
        /// </summary>
        public enum CameraMode
        {
            /// <summary>The right button rotates the camera</summary>
            Orbit,
            /// <summary>The right button pans the camera</summary>
            Pan
        }

        /// <summary>
        /// The most grid cells per side of a map mesh
        /// </summary>
        private const int MaxMapGridCells = 256;
        /// <summary>
        /// The grid cells per side of a tile mesh
        /// </summary>
        private const int TileGridCells = 16;
        private static readonly Color SelectionColor = Color.FromRgb(255, 140, 0);

        #region Properties

        /// <summary>
        /// The view that shows this view model. Setting it fills its viewport.
        /// </summary>
        public SitePlannerViewportWidget ViewportControl
        {
            get { return viewportControl; }
            set
            {
                viewportControl = value;
                if (viewportControl != null)
                {
                    viewportControl.ViewportControl.EffectsManager = EffectsManager;
                    viewportControl.ViewportControl.Camera = Camera;
                    RefreshViewportItems();
                }
            }
        }
        private SitePlannerViewportWidget viewportControl;

        /// <summary>
        /// The effects manager with the site planner's render techniques
        /// </summary>
        public IEffectsManager EffectsManager { get; }

        /// <summary>
        /// The camera of the viewport
        /// </summary>
        public PerspectiveCamera Camera { get; }

        /// <summary>
        /// Moves the selected building
        /// </summary>
        public MoveOperation MoveOperation { get; }

        /// <summary>
        /// Rotates the selected building
        /// </summary>
        public RotateOperation RotateOperation { get; }

        /// <summary>
        /// The buildings shown
        /// </summary>
        public ObservableCollection<BuildingVM> Buildings { get; } = new ObservableCollection<BuildingVM>();

        /// <summary>
        /// The maps shown
        /// </summary>
        public ObservableCollection<GeoMapVM> Maps { get; } = new ObservableCollection<GeoMapVM>();

        /// <summary>
        /// The selected building, null when none is selected. Selecting a building deselects the map.
        /// </summary>
        public SitePlannerBuilding SelectedBuilding
        {
            get { return selectedBuilding; }
            set
            {
                if (selectedBuilding != value)
                {
                    var old = SelectedBuildingVM;
                    selectedBuilding = value;
                    SelectedBuildingVM = Buildings.FirstOrDefault(x => x.Building == value);
                    if (value != null && selectedMap != null)
                    {
                        selectedMap = null;
                        NotifyPropertyChanged(nameof(SelectedMap));
                        UpdateMapGrid();
                    }

                    if (old != null)
                        ApplyColor(old);
                    if (SelectedBuildingVM != null)
                        ApplyColor(SelectedBuildingVM);

                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(SelectedBuildingVM));
                    CreatePropertyItems();
                }
            }
        }
        private SitePlannerBuilding selectedBuilding;

        /// <summary>
        /// The view model of <see cref="SelectedBuilding"/>
        /// </summary>
        public BuildingVM SelectedBuildingVM { get; private set; }

        /// <summary>
        /// The selected map, null when none is selected. Selecting a map deselects the building.
        /// </summary>
        public SitePlannerMap SelectedMap
        {
            get { return selectedMap; }
            set
            {
                if (selectedMap != value)
                {
                    selectedMap = value;
                    if (value != null && selectedBuilding != null)
                        SelectedBuilding = null;
                    UpdateMapGrid();
                    NotifyPropertyChanged();
                    CreatePropertyItems();
                }
            }
        }
        private SitePlannerMap selectedMap;

        /// <summary>
        /// What the right mouse button does
        /// </summary>
        public CameraMode CurrentCameraMode
        {
            get { return currentCameraMode; }
            set { currentCameraMode = value; NotifyPropertyChanged(); }
        }
        private CameraMode currentCameraMode = CameraMode.Orbit;

        /// <summary>
        /// Whether the name of each building is shown in the viewport
        /// </summary>
        public bool DisplayBuildingNames
        {
            get { return displayBuildingNames; }
            set { displayBuildingNames = value; NotifyPropertyChanged(); }
        }
        private bool displayBuildingNames;

        /// <summary>
        /// True while the camera is panned
        /// </summary>
        public bool IsPanning { get; private set; }

        #endregion

        private readonly SitePlannerProject project;
        private readonly ComponentSitePlannerExchange sitePlannerCommunicator;
        private readonly IComponentGeometryExchange geometryCommunicator;
        private readonly Dispatcher dispatcher;

        private LocalGeoFrame frame;
        private bool isFallbackFrame;
        private Point3D cameraTarget = new Point3D(0, 0, 0);

        private readonly HashSet<BuildingVM> dirtyBuildings = new HashSet<BuildingVM>();
        private readonly Dictionary<BuildingVM, List<GeometryModel>> ownedModels = new Dictionary<BuildingVM, List<GeometryModel>>();
        private readonly Dictionary<GeoMapVM, string> mapSignatures = new Dictionary<GeoMapVM, string>();
        private readonly Dictionary<GeoMapVM, Point3D[,]> mapGrids = new Dictionary<GeoMapVM, Point3D[,]>();
        private LineMaterialGeometryModel3D mapGridModel;

        private TileManager tileManager;
        private int tileLevel = -1;
        private readonly Dictionary<TileIndex, CustomTileModel3D> tileModels = new Dictionary<TileIndex, CustomTileModel3D>();

        /// <summary>
        /// Creates the view model and loads the buildings and maps of the project
        /// </summary>
        /// <param name="project">The site planner project</param>
        /// <param name="sitePlannerCommunicator">Links buildings and components</param>
        /// <param name="geometryCommunicator">Used when geometry models are loaded</param>
        public SitePlannerViewportWidgetVM(IServicesProvider servicesProvider, SitePlannerProject project,
            ComponentSitePlannerExchange sitePlannerCommunicator, IComponentGeometryExchange geometryCommunicator)
            : base(servicesProvider)
        {
            this.project = project;
            this.sitePlannerCommunicator = sitePlannerCommunicator;
            this.geometryCommunicator = geometryCommunicator;
            this.dispatcher = Dispatcher.CurrentDispatcher;

            this.EffectsManager = new CustomEffectsManager();
            this.Camera = new PerspectiveCamera
            {
                Position = new Point3D(0, 300, 300),
                LookDirection = new Vector3D(0, -300, -300),
                UpDirection = new Vector3D(0, 1, 0),
                FieldOfView = 45,
                NearPlaneDistance = 0.5,
                FarPlaneDistance = 1e6,
            };

            this.MoveOperation = new MoveOperation(this);
            this.RotateOperation = new RotateOperation(this);
            this.MoveOperation.TransformFinished += Operation_TransformFinished;
            this.RotateOperation.TransformFinished += Operation_TransformFinished;

            project.Buildings.CollectionChanged += Project_CollectionChanged;
            project.Maps.CollectionChanged += Project_CollectionChanged;
            project.ValueMap.ValueMappingChanged += ValueMap_ValueMappingChanged;

            SynchronizeEntities();
            ZoomToSelection();
        }

        #region Coordinates

        /// <summary>
        /// Converts a WGS position (longitude, latitude, height) to world space
        /// </summary>
        public Point3D FromWGSToWS(Point3D wgs)
        {
            var l = Frame.ToLocal((wgs.X, wgs.Y, wgs.Z));
            return new Point3D(l.X, l.Y, l.Z);
        }

        /// <summary>
        /// Converts a world space position to WGS (longitude, latitude, height)
        /// </summary>
        public Point3D FromWSToWGS(Point3D ws)
        {
            var w = Frame.ToWGS84((ws.X, ws.Y, ws.Z));
            return new Point3D(w.Lon, w.Lat, w.Height);
        }

        private LocalGeoFrame Frame
        {
            get
            {
                if (frame == null)
                {
                    frame = new LocalGeoFrame((0, 0, 0));
                    isFallbackFrame = true;
                }
                return frame;
            }
        }

        /// <summary>
        /// Places the frame at the first geo reference of the site, so the numbers in world space stay small.
        /// Returns true when the frame moved.
        /// </summary>
        private bool UpdateFrame()
        {
            if (frame != null && !isFallbackFrame)
                return false;

            Point3D? origin = Buildings.SelectMany(x => x.Models).SelectMany(x => x.GeoReferences)
                .Select(x => (Point3D?)x.ReferencePoint).FirstOrDefault();
            if (origin == null)
            {
                foreach (var map in project.Maps)
                {
                    var geoMap = GetGeoMap(map);
                    if (geoMap != null && geoMap.GeoReferences.Count > 0)
                    {
                        origin = geoMap.GeoReferences[0].ReferencePoint;
                        break;
                    }
                }
            }

            if (origin == null)
                return false;

            frame = new LocalGeoFrame((origin.Value.X, origin.Value.Y, origin.Value.Z));
            isFallbackFrame = false;
            return true;
        }

        #endregion

        #region Synchronization

        /// <summary>
        /// Brings the viewport up to date with the project: adds and removes buildings and maps, places the buildings
        /// at their current geo references, rebuilds changed geometry and maps
        /// </summary>
        public void SynchronizeEntities()
        {
            bool itemsChanged = false;

            //Buildings
            foreach (var removed in Buildings.Where(x => !project.Buildings.Contains(x.Building)).ToList())
            {
                ReleaseBuilding(removed);
                Buildings.Remove(removed);
                itemsChanged = true;
            }
            foreach (var building in project.Buildings.Where(b => !Buildings.Any(x => x.Building == b)).ToList())
            {
                var vm = LoadBuilding(building);
                if (vm != null)
                {
                    Buildings.Add(vm);
                    itemsChanged = true;
                }
            }

            //Maps
            foreach (var removed in Maps.Where(x => !project.Maps.Contains(x.Map)).ToList())
            {
                removed.Map.PropertyChanged -= Map_PropertyChanged;
                Maps.Remove(removed);
                mapSignatures.Remove(removed);
                mapGrids.Remove(removed);
                itemsChanged = true;
            }
            foreach (var map in project.Maps.Where(m => !Maps.Any(x => x.Map == m)).ToList())
            {
                if (map.GeoMapRes == null || !map.GeoMapRes.Exists)
                    continue;
                map.PropertyChanged += Map_PropertyChanged;
                Maps.Add(new GeoMapVM(map, null));
                itemsChanged = true;
            }

            bool frameChanged = UpdateFrame();
            if (frameChanged)
            {
                mapSignatures.Clear();
                ClearTiles();
            }

            foreach (var building in Buildings)
            {
                if (dirtyBuildings.Contains(building) || building.GeometryModelToMesh.Count == 0)
                {
                    UpdateBuildingMeshes(building);
                    itemsChanged = true;
                }
                UpdateBuildingPlacement(building);
            }
            dirtyBuildings.Clear();

            foreach (var map in Maps)
            {
                var geoMap = GetGeoMap(map.Map);
                string signature = MapSignature(map.Map, geoMap);
                if (!mapSignatures.TryGetValue(map, out var old) || old != signature)
                {
                    mapSignatures[map] = signature;
                    map.Mesh = CreateMapMesh(map, geoMap);
                    itemsChanged = true;
                }
            }

            if (selectedBuilding != null && !Buildings.Any(x => x.Building == selectedBuilding))
                SelectedBuilding = null;
            if (selectedMap != null && !Maps.Any(x => x.Map == selectedMap))
                SelectedMap = null;
            if (SelectedBuildingVM == null && selectedBuilding != null)
                SelectedBuildingVM = Buildings.FirstOrDefault(x => x.Building == selectedBuilding);

            if (itemsChanged)
            {
                UpdateMapGrid();
                RefreshViewportItems();
            }
            else
                ViewportControl?.ViewportControl.InvalidateRender();
        }

        /// <summary>
        /// Puts all models into the viewport: the depth sampling mesh first, then the larger models before the smaller
        /// ones (see <see cref="MeshBySizeSorter"/>)
        /// </summary>
        private void RefreshViewportItems()
        {
            var viewport = ViewportControl?.ViewportControl;
            if (viewport == null)
                return;

            var meshes = new ArrayList();
            meshes.AddRange(tileModels.Values.ToList());
            meshes.AddRange(Maps.Where(x => x.Mesh != null).Select(x => x.Mesh).ToList());
            meshes.AddRange(Buildings.SelectMany(x => x.Meshes).ToList());
            meshes.Sort(new MeshBySizeSorter());

            viewport.Items.Clear();
            viewport.Items.Add(ViewportControl.DepthMeshGeometry);
            foreach (var mesh in meshes)
                viewport.Items.Add(mesh);
            if (mapGridModel != null)
                viewport.Items.Add(mapGridModel);

            viewport.InvalidateRender();
        }

        private void Project_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SynchronizeEntities();
        }

        private void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SynchronizeEntities();
        }

        #endregion

        #region Buildings

        private BuildingVM LoadBuilding(SitePlannerBuilding building)
        {
            if (building.GeometryModelRes == null || !building.GeometryModelRes.Exists)
                return null;

            var file = new FileInfo(building.GeometryModelRes.ResourceFile.CurrentFullPath);
            var store = ServiceProvider.GetService<IGeometryViewerService>();

            GeometryModel model;
            var storedBefore = store?.Models.ToList() ?? new List<GeometryModel>();
            try
            {
                // Takes the model from the store when it is loaded already (counting this building as a user),
                // otherwise loads it and its linked models into the store; ReleaseBuilding gives back the references the load took
                model = SimGeoIO.Load(file, new TemporaryGeometryViewerInstance(geometryCommunicator), store, OffsetAlgorithm.Simgeo);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                return null;
            }

            var geometryModels = AllModels(model).ToList();
            var vm = new BuildingVM(building, geometryModels.Select(x => x.Geometry).ToList(), model);
            foreach (var data in vm.Models)
            {
                data.GeometryAdded += (s, g) => dirtyBuildings.Add(vm);
                data.GeometryRemoved += (s, g) => dirtyBuildings.Add(vm);
                data.GeometryChanged += (s, g) => dirtyBuildings.Add(vm);
            }
            building.PropertyChanged += Building_PropertyChanged;
            ownedModels[vm] = SimGeoIO.LoadReferences(model, storedBefore);
            return vm;
        }

        private static IEnumerable<GeometryModel> AllModels(GeometryModel model)
        {
            yield return model;
            foreach (var linked in model.LinkedModels)
                foreach (var m in AllModels(linked))
                    yield return m;
        }

        private void ReleaseBuilding(BuildingVM building)
        {
            building.Building.PropertyChanged -= Building_PropertyChanged;
            dirtyBuildings.Remove(building);
            var store = ServiceProvider.GetService<IGeometryViewerService>();
            if (store != null && ownedModels.TryGetValue(building, out var models))
            {
                foreach (var model in models)
                    store.RemoveGeometryModel(model);
            }
            ownedModels.Remove(building);
        }

        /// <summary>
        /// Writes the geometry files of the buildings whose geo references a committed move or rotation has changed
        /// </summary>
        private void Operation_TransformFinished(object sender, GeometryTransformFinishedEventArgs e)
        {
            if (!e.IsCommitted)
                return;

            var references = e.AffectedGeoReferences.ToList();
            foreach (var building in Buildings.Where(x => x.Models.Any(m => m.GeoReferences.Any(references.Contains))).ToList())
                if (!SimGeoIO.Save(building.GeometryModel, building.GeometryModel.File, SimGeoIO.WriteMode.Merge))
                    ServiceProvider.GetService<IMessageService>()?.ShowMessage(SIMULTAN.Lang.GEO_SAVE_OPERATION_FAILED, SIMULTAN.Lang.GEO_SAVE_OPERATION_FAILED);
        }

        private void Building_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SitePlannerBuilding.CustomColor))
            {
                var vm = Buildings.FirstOrDefault(x => x.Building == sender);
                if (vm != null)
                    ApplyColor(vm);
            }
        }

        /// <summary>
        /// Rebuilds the meshes of a building from its faces (in model coordinates; the placement is the transform)
        /// </summary>
        private void UpdateBuildingMeshes(BuildingVM building)
        {
            var models = AllModels(building.GeometryModel).ToList();
            foreach (var key in building.GeometryModelToMesh.Keys.Where(k => !models.Any(m => m.Id == k)).ToList())
                building.GeometryModelToMesh.Remove(key);

            foreach (var model in models)
            {
                MeshGeometryModel3D mesh;
                if (building.GeometryModelToMesh.TryGetValue(model.Id, out var entry))
                    mesh = entry.Item1;
                else
                    mesh = new CustomBuildingMeshModel3D { Geometry = GeometryToMeshConverter.CreateEmptyMeshModel().Geometry };

                GeometryToMeshConverter.UpdateModel(mesh, model.Geometry.Faces.ToList(), f => f.Boundary.Edges.Select(e => e.StartVertex), mesh);
                building.GeometryModelToMesh[model.Id] = (mesh, new BoundingBox());
            }
            ApplyColor(building);
        }

        /// <summary>
        /// Places the meshes of a building by fitting its model coordinates onto the world space positions of its
        /// geo references (rotation and translation). Buildings with fewer than three geo references stay where
        /// they are.
        /// </summary>
        private void UpdateBuildingPlacement(BuildingVM building)
        {
            var references = building.Models.SelectMany(x => x.GeoReferences).ToList();
            if (references.Count < 3)
                return;

            var transform = FitRigidTransform(references.Select(x => x.Vertex.Position).ToList(),
                references.Select(x => FromWGSToWS(x.ReferencePoint)).ToList());
            if (transform == null)
                return;

            foreach (var entry in building.GeometryModelToMesh.ToList())
            {
                var mesh = entry.Value.Item1;
                mesh.Transform = new MatrixTransform3D(transform.Value);
                var bounds = TransformBounds(mesh.Geometry.Bound, transform.Value);
                var wgsMin = FromWSToWGS(bounds.Location);
                var wgsMax = FromWSToWGS(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ));
                var box = new BoundingBox(
                    new Vector3((float)Math.Min(wgsMin.X, wgsMax.X), (float)Math.Min(wgsMin.Y, wgsMax.Y), (float)Math.Min(wgsMin.Z, wgsMax.Z)),
                    new Vector3((float)Math.Max(wgsMin.X, wgsMax.X), (float)Math.Max(wgsMin.Y, wgsMax.Y), (float)Math.Max(wgsMin.Z, wgsMax.Z)));
                if (!entry.Value.Item2.Equals(box))
                    building.GeometryModelToMesh[entry.Key] = (mesh, box);
            }
        }

        /// <summary>
        /// The rotation and translation that moves the source points onto the target points best (least squares,
        /// Kabsch). Null when the points do not span a plane.
        /// </summary>
        private static Matrix3D? FitRigidTransform(List<Point3D> source, List<Point3D> target)
        {
            var sc = new Vector3D(source.Average(p => p.X), source.Average(p => p.Y), source.Average(p => p.Z));
            var tc = new Vector3D(target.Average(p => p.X), target.Average(p => p.Y), target.Average(p => p.Z));

            var h = Matrix<double>.Build.Dense(3, 3);
            for (int i = 0; i < source.Count; i++)
            {
                var s = (Vector3D)source[i] - sc;
                var t = (Vector3D)target[i] - tc;
                var sv = new[] { s.X, s.Y, s.Z };
                var tv = new[] { t.X, t.Y, t.Z };
                for (int r = 0; r < 3; r++)
                    for (int c = 0; c < 3; c++)
                        h[r, c] += sv[r] * tv[c];
            }

            var svd = h.Svd(true);
            if (svd.S[1] < 1e-9 * Math.Max(1.0, svd.S[0]))
                return null;

            var v = svd.VT.Transpose();
            var ut = svd.U.Transpose();
            var rotation = v * ut;
            if (rotation.Determinant() < 0)
            {
                // A reflection fits as well when the points lie in a plane; both frames are right-handed
                var d = Matrix<double>.Build.DenseIdentity(3);
                d[2, 2] = -1;
                rotation = v * d * ut;
            }

            // Row vector convention of Matrix3D: p' = p * M, so M holds the transposed rotation
            var rc = rotation * Vector<double>.Build.DenseOfArray(new[] { sc.X, sc.Y, sc.Z });
            return new Matrix3D(
                rotation[0, 0], rotation[1, 0], rotation[2, 0], 0,
                rotation[0, 1], rotation[1, 1], rotation[2, 1], 0,
                rotation[0, 2], rotation[1, 2], rotation[2, 2], 0,
                tc.X - rc[0], tc.Y - rc[1], tc.Z - rc[2], 1);
        }

        /// <summary>
        /// The name of each placed building with the world space point above the center of its top where the name is shown
        /// </summary>
        public IEnumerable<(string Name, Point3D Position)> BuildingNamePositions()
        {
            foreach (var building in Buildings)
            {
                var bounds = Rect3D.Empty;
                foreach (var mesh in building.Meshes.Where(x => x.Geometry != null && x.Geometry.Positions != null && x.Geometry.Positions.Count > 0))
                    bounds.Union(TransformBounds(mesh.Geometry.Bound, mesh.Transform != null ? mesh.Transform.Value : Matrix3D.Identity));
                if (!bounds.IsEmpty)
                    yield return (building.Building.Name, new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ / 2));
            }
        }

        private static Rect3D TransformBounds(BoundingBox box, Matrix3D transform)
        {
            var result = Rect3D.Empty;
            foreach (var corner in box.GetCorners())
                result.Union(transform.Transform(new Point3D(corner.X, corner.Y, corner.Z)));
            return result;
        }

        /// <summary>
        /// Colours a building: by the active value mapping when it is enabled and the building's component points
        /// into its table, otherwise in the building's own colour; the selected building is highlighted
        /// </summary>
        private void ApplyColor(BuildingVM building)
        {
            Color color = building.Building.CustomColor;

            var parameters = project.ValueMap.ActiveParametersAssociation?.Parameters;
            if (project.ValueMap.IsEnabled && parameters != null && sitePlannerCommunicator != null)
            {
                int index = sitePlannerCommunicator.GetValueMappingIndex(building.Building, parameters);
                if (index >= 0)
                    color = parameters.GetColor(index);
            }

            var color4 = color.ToColor4();
            if (building == SelectedBuildingVM)
                color4 = Color4.Lerp(color4, SelectionColor.ToColor4(), 0.5f);

            foreach (var mesh in building.Meshes)
                mesh.Material = new PhongMaterial { DiffuseColor = color4 };
        }

        /// <summary>
        /// Colours the given buildings again (after their component links or the value mapping changed)
        /// </summary>
        public void PerformValueMapping(IEnumerable<SitePlannerBuilding> affectedBuildings)
        {
            foreach (var building in Buildings.Where(x => affectedBuildings.Contains(x.Building)).ToList())
                ApplyColor(building);
            ViewportControl?.ViewportControl.InvalidateRender();
        }

        private void ValueMap_ValueMappingChanged(object sender, EventArgs e)
        {
            PerformValueMapping(project.Buildings.ToList());
        }

        #endregion

        #region Maps

        private GeoMap GetGeoMap(SitePlannerMap map)
        {
            if (map.GeoMapRes == null || !map.GeoMapRes.Exists)
                return null;
            try
            {
                return sitePlannerCommunicator.Manager.GetGeoMapByFile(new FileInfo(map.GeoMapRes.ResourceFile.CurrentFullPath));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static string MapSignature(SitePlannerMap map, GeoMap geoMap)
        {
            if (geoMap == null)
                return string.Empty;
            return string.Join(";", new object[] { map.GridCellSize, geoMap.MapImageRes?.ResourceFile?.CurrentFullPath }
                .Concat(geoMap.GeoReferences.Select(x => (object)(x.ImagePosition.ToString() + "|" + x.ReferencePoint.ToString()))));
        }

        /// <summary>
        /// Builds the mesh of a map: a grid of <see cref="SitePlannerMap.GridCellSize"/> meters over the area that the
        /// image covers, at the mean height of its geo references, coloured from the image. The image positions are
        /// found with thin plate splines through the geo references. Null when the map has no image or fewer than three
        /// usable geo references.
        /// </summary>
        private MeshGeometryModel3D CreateMapMesh(GeoMapVM mapVM, GeoMap geoMap)
        {
            mapGrids.Remove(mapVM);
            var imageFile = geoMap?.MapImageRes?.ResourceFile;
            if (imageFile == null || !File.Exists(imageFile.CurrentFullPath) || geoMap.GeoReferences.Count < 3)
                return null;

            ThinPlateSpline imageToWGS, wgsToImage;
            try
            {
                imageToWGS = new ThinPlateSpline(geoMap.GeoReferences.Select(x => (x.ImagePosition, new Point(x.ReferencePoint.X, x.ReferencePoint.Y))).ToList());
                wgsToImage = new ThinPlateSpline(geoMap.GeoReferences.Select(x => (new Point(x.ReferencePoint.X, x.ReferencePoint.Y), x.ImagePosition)).ToList());
            }
            catch (InvalidControlPointsException)
            {
                return null;
            }

            //Area of the image in WGS (corners and edge centers)
            var outline = new[] { 0.0, 0.5, 1.0 }.SelectMany(u => new[] { 0.0, 0.5, 1.0 }.Select(v => imageToWGS.Interpolate(new Point(u, v)))).ToList();
            double minLon = outline.Min(p => p.X), maxLon = outline.Max(p => p.X);
            double minLat = outline.Min(p => p.Y), maxLat = outline.Max(p => p.Y);
            double height = geoMap.GeoReferences.Average(x => x.ReferencePoint.Z);

            var sw = FromWGSToWS(new Point3D(minLon, minLat, height));
            var ne = FromWGSToWS(new Point3D(maxLon, maxLat, height));
            double cell = Math.Max(1, mapVM.Map.GridCellSize);
            int nx = Math.Max(1, Math.Min(MaxMapGridCells, (int)Math.Ceiling(Math.Abs(ne.X - sw.X) / cell)));
            int ny = Math.Max(1, Math.Min(MaxMapGridCells, (int)Math.Ceiling(Math.Abs(ne.Z - sw.Z) / cell)));

            var vertices = new Point3D[nx + 1, ny + 1];
            var texCoords = new Point[nx + 1, ny + 1];
            var mask = new bool[nx + 1, ny + 1];
            for (int i = 0; i <= nx; i++)
            {
                for (int j = 0; j <= ny; j++)
                {
                    double lon = minLon + (maxLon - minLon) * i / nx;
                    double lat = minLat + (maxLat - minLat) * j / ny;
                    vertices[i, j] = FromWGSToWS(new Point3D(lon, lat, height));
                    var tc = wgsToImage.Interpolate(new Point(lon, lat));
                    texCoords[i, j] = tc;
                    mask[i, j] = tc.X >= 0 && tc.X <= 1 && tc.Y >= 0 && tc.Y <= 1;
                }
            }

            var geometry = GeometryToMeshConverter.CreateGridPlaneGeometry(vertices, texCoords, mask);
            try
            {
                using (var image = new System.Drawing.Bitmap(imageFile.CurrentFullPath))
                    ColorFromImage(geometry, image);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }

            mapGrids[mapVM] = vertices;
            var mesh = new CustomMapMeshModel3D { Geometry = geometry, Material = new DiffuseMaterial() };
            mesh.DataContext = mesh;
            return mesh;
        }

        /// <summary>
        /// Gives each vertex the colour of the image at its texture coordinate
        /// </summary>
        private static void ColorFromImage(MeshGeometry3D geometry, System.Drawing.Bitmap image)
        {
            var colors = new Color4Collection(geometry.Positions.Count);
            foreach (var tc in geometry.TextureCoordinates)
            {
                int x = Math.Max(0, Math.Min(image.Width - 1, (int)Math.Round(tc.X * (image.Width - 1))));
                int y = Math.Max(0, Math.Min(image.Height - 1, (int)Math.Round(tc.Y * (image.Height - 1))));
                var c = image.GetPixel(x, y);
                colors.Add(new Color4(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f));
            }
            geometry.Colors = colors;
        }

        /// <summary>
        /// Shows the grid lines of the selected map
        /// </summary>
        private void UpdateMapGrid()
        {
            var mapVM = Maps.FirstOrDefault(x => x.Map == selectedMap);
            mapGridModel = mapVM != null && mapGrids.TryGetValue(mapVM, out var grid) ? GeometryToMeshConverter.CreateGridLineModel(grid) : null;
            RefreshViewportItems();
        }

        #endregion

        #region Tiles

        /// <summary>
        /// Requests the map tiles around the point the camera looks at, at a level that fits the camera distance
        /// </summary>
        public void UpdateTileManager()
        {
            if (tileManager == null)
            {
                tileManager = new TileManager();
                tileManager.Tracker.TileUpdated += Tracker_TileUpdated;
            }

            var target = FromWSToWGS(cameraTarget);
            double distance = Math.Max(1.0, (Camera.Position - cameraTarget).Length);
            double halfSize = distance * Math.Tan(Camera.FieldOfView * Math.PI / 360.0) * 2;
            // Web mercator stretches distances by 1 / cos(latitude)
            double half = halfSize / Math.Max(0.01, Math.Cos(target.Y * Math.PI / 180.0));
            var center = TileManager.WGSToMercator(target.X, target.Y);

            double pixels = ViewportControl != null && ViewportControl.ActualHeight > 0 ? ViewportControl.ActualHeight : 768;
            int level = TileManager.GetLevel(2 * half / pixels);
            if (level != tileLevel)
            {
                ClearTiles();
                tileLevel = level;
            }

            tileManager.ViewChanged(new Extent(center.X - half, center.Y - half, center.X + half, center.Y + half), level, new Point(center.X, center.Y));
        }

        private void Tracker_TileUpdated(object sender, TileTracker.TileEventArgs args)
        {
            var tile = args.SurroundingTiles[1, 1];
            dispatcher.BeginInvoke(new Action(() =>
            {
                if (tile == null || args.Index.Level != tileLevel || IsDisposed)
                    return;
                tileModels[args.Index] = CreateTileModel(tile);
                RefreshViewportItems();
            }));
        }

        /// <summary>
        /// A grid over the tile's area, coloured from the tile image, at the heights of its elevation tile or at the
        /// height of the site
        /// </summary>
        private CustomTileModel3D CreateTileModel(Tile tile)
        {
            var extent = tile.TileInfo.Extent;
            var vertices = new Point3D[TileGridCells + 1, TileGridCells + 1];
            var texCoords = new Point[TileGridCells + 1, TileGridCells + 1];
            var mask = new bool[TileGridCells + 1, TileGridCells + 1];
            var heights = tile.ElevationTile?.Heights;

            for (int i = 0; i <= TileGridCells; i++)
            {
                for (int j = 0; j <= TileGridCells; j++)
                {
                    double u = (double)i / TileGridCells, v = (double)j / TileGridCells;
                    var wgs = TileManager.MercatorToWGS(extent.MinX + u * extent.Width, extent.MaxY - v * extent.Height);
                    double height = Frame.Origin.Height;
                    if (heights != null)
                        height = heights[(int)Math.Round(v * (heights.GetLength(0) - 1)), (int)Math.Round(u * (heights.GetLength(1) - 1))];
                    vertices[i, j] = FromWGSToWS(new Point3D(wgs.Longitude, wgs.Latitude, height));
                    texCoords[i, j] = new Point(u, v);
                    mask[i, j] = true;
                }
            }

            tile.BoundingPoints = new List<Point3D> { vertices[0, 0], vertices[TileGridCells, 0], vertices[TileGridCells, TileGridCells], vertices[0, TileGridCells] };

            var geometry = GeometryToMeshConverter.CreateGridPlaneGeometry(vertices, texCoords, mask);
            var bitmap = tile.Image as System.Drawing.Bitmap;
            if (bitmap != null)
                ColorFromImage(geometry, bitmap);

            return new CustomTileModel3D { Geometry = geometry, Material = new DiffuseMaterial(), SpatialBounds = tile.BoundingPoints };
        }

        private void ClearTiles()
        {
            tileModels.Clear();
            tileManager?.Cache.Clear();
            tileLevel = -1;
        }

        #endregion

        #region Selection, Camera

        /// <summary>
        /// Selects the building or map that a mesh belongs to; other meshes (or null) clear the selection
        /// </summary>
        public void SetSelectedObject(MeshGeometryModel3D mesh)
        {
            var building = mesh == null ? null : Buildings.FirstOrDefault(x => x.Meshes.Contains(mesh));
            var map = mesh == null ? null : Maps.FirstOrDefault(x => x.Mesh == mesh);

            if (building != null)
                SelectedBuilding = building.Building;
            else if (map != null)
                SelectedMap = map.Map;
            else
            {
                SelectedBuilding = null;
                SelectedMap = null;
            }
        }

        /// <summary>
        /// Opens the geometry of a double clicked building in the geometry viewer
        /// </summary>
        public void ModelDoubleClicked(MeshGeometryModel3D mesh)
        {
            var building = Buildings.FirstOrDefault(x => x.Meshes.Contains(mesh));
            if (building != null)
                ServiceProvider.GetService<IGeometryViewerService>()?.Open(building.Building.GeometryModelRes.ResourceFile, OpenMode.PrimaryAndLinked, geometryCommunicator);
        }

        /// <summary>
        /// Fills the property editor with the selected building or map; without selection, the editor is cleared
        /// when it shows site planner items
        /// </summary>
        public void CreatePropertyItems()
        {
            var propertyService = ServiceProvider.GetService<IPropertyEditorService>();
            if (propertyService == null)
                return;

            var groups = new List<PropertyItemsGroup>();
            if (selectedBuilding != null)
                groups.Add(new PropertyItemsGroup(selectedBuilding.Name, SITEPLANNER_KEY,
                    new object[] { new BuildingPropertyVM(selectedBuilding, ServiceProvider, sitePlannerCommunicator) }));
            if (selectedMap != null)
                groups.Add(new PropertyItemsGroup(selectedMap.GeoMapRes?.ResourceFile?.Name ?? string.Empty, SITEPLANNER_KEY,
                    new object[] { new GeoMapPropertyVM(selectedMap, ServiceProvider) }));

            if (groups.Count > 0)
                propertyService.SetItems(groups);
            else if (propertyService.Items != null && propertyService.Items.All(x => x.Key.Equals(SITEPLANNER_KEY)))
                propertyService.ClearItems();
        }

        /// <summary>
        /// Moves the camera so that the selected building or map (or, without selection, the whole site) fills the view
        /// </summary>
        public void ZoomToSelection()
        {
            IEnumerable<MeshGeometryModel3D> meshes;
            if (SelectedBuildingVM != null)
                meshes = SelectedBuildingVM.Meshes;
            else if (selectedMap != null)
                meshes = Maps.Where(x => x.Map == selectedMap && x.Mesh != null).Select(x => x.Mesh);
            else
                meshes = Buildings.SelectMany(x => x.Meshes).Concat(Maps.Where(x => x.Mesh != null).Select(x => x.Mesh));

            var bounds = Rect3D.Empty;
            foreach (var mesh in meshes.Where(x => x.Geometry != null && x.Geometry.Positions != null && x.Geometry.Positions.Count > 0))
            {
                var transform = mesh.Transform != null ? mesh.Transform.Value : Matrix3D.Identity;
                bounds.Union(TransformBounds(mesh.Geometry.Bound, transform));
            }
            if (bounds.IsEmpty)
                return;

            cameraTarget = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            if (ViewportControl != null)
            {
                ViewportControl.ZoomTo(bounds);
                UpdateTileManager();
            }
            else
            {
                double radius = Math.Max(10, new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length);
                var look = Camera.LookDirection;
                look.Normalize();
                Camera.Position = cameraTarget - look * radius * 2;
                Camera.LookDirection = look * radius * 2;
            }
        }

        /// <summary>
        /// Starts panning the camera
        /// </summary>
        /// <param name="screenPosition">The mouse position where panning starts</param>
        public void StartPanning(Point screenPosition)
        {
            IsPanning = true;
        }

        /// <summary>
        /// Ends panning and loads the tiles of the new view
        /// </summary>
        public void StopPanning()
        {
            IsPanning = false;
            UpdateTileManager();
        }

        /// <summary>
        /// Moves the camera parallel to the view plane so that the point it looks at follows the mouse
        /// </summary>
        /// <param name="mouseDelta">The mouse movement in pixels</param>
        public void PanCamera(Vector mouseDelta)
        {
            var look = Camera.LookDirection;
            look.Normalize();
            var right = Vector3D.CrossProduct(look, Camera.UpDirection);
            if (right.LengthSquared < 1e-12)
                return;
            right.Normalize();
            var up = Vector3D.CrossProduct(right, look);
            up.Normalize();

            double distance = Math.Max(1.0, Vector3D.DotProduct(cameraTarget - Camera.Position, look));
            double pixels = ViewportControl != null && ViewportControl.ActualHeight > 0 ? ViewportControl.ActualHeight : 768;
            double metersPerPixel = 2 * distance * Math.Tan(Camera.FieldOfView * Math.PI / 360.0) / pixels;

            var offset = (-right * mouseDelta.X + up * mouseDelta.Y) * metersPerPixel;
            Camera.Position += offset;
            cameraTarget += offset;
        }

        /// <summary>
        /// Sets the point the camera looks at (e.g. the surface below the screen center)
        /// </summary>
        public void SetCameraTarget(Point3D target)
        {
            cameraTarget = target;
        }

        #endregion

        /// <summary>
        /// Detaches the view model from the project and releases the geometry models and tiles
        /// </summary>
        public void DisposeViewport()
        {
            project.Buildings.CollectionChanged -= Project_CollectionChanged;
            project.Maps.CollectionChanged -= Project_CollectionChanged;
            project.ValueMap.ValueMappingChanged -= ValueMap_ValueMappingChanged;

            foreach (var building in Buildings)
                ReleaseBuilding(building);
            foreach (var map in Maps)
                map.Map.PropertyChanged -= Map_PropertyChanged;
            Buildings.Clear();
            Maps.Clear();

            if (tileManager != null)
            {
                tileManager.Tracker.TileUpdated -= Tracker_TileUpdated;
                tileManager.Dispose();
                tileManager = null;
            }
            tileModels.Clear();

            ViewportControl?.ViewportControl.Items.Clear();
            Dispose();
        }
    }
}
