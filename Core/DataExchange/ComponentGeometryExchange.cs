using GeometryViewer.Model.Geometry;
using ParameterStructure.Assets;
using ParameterStructure.Component;
using ParameterStructure.Geometry;
using SIMULTAN.DataExchange.Networks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SimComponent = ParameterStructure.Component.Component;

namespace SIMULTAN.DataExchange
{
    /// <summary>
    /// Connects the components of a project with its geometry files. A component is associated with a geometry through
    /// one of its geometry instances (<see cref="GeometricRelationship"/>), which names the resource of the geometry file
    /// (its key) and the id of the geometry in it. Geometry files are found through the resources of the project.
    /// </summary>
    public class ComponentGeometryExchange : IComponentGeometryExchange
    {
        /// <summary>
        /// Parameter that gives the thickness of a face's material towards the inside (against the face normal)
        /// </summary>
        public const string OFFSET_INNER_PARAMETER = "RP_MATERIAL_COMPOSITE_D_IN";
        /// <summary>
        /// Parameter that gives the thickness of a face's material towards the outside (along the face normal)
        /// </summary>
        public const string OFFSET_OUTER_PARAMETER = "RP_MATERIAL_COMPOSITE_D_OUT";

        private readonly ComponentFactory componentFactory;
        private readonly AssetManager assetManager;
        private readonly List<BaseGeometry> pendingChanges = new List<BaseGeometry>();
        private bool enableAsyncUpdates = true;

        /// <summary>
        /// The store of the loaded geometry models (the geometry viewer), null while there is none
        /// </summary>
        public IGeometryModelStore ModelStore { get; set; }

        /// <summary>
        /// Connects the networks of the project with the geometry files that show them
        /// </summary>
        public INetworkGeometryExchange NetworkCommunicator { get; }

        /// <summary>
        /// When true, <see cref="AssociationChanged"/> is raised later through the synchronization context of the thread
        /// that changed the association (collecting several changes into one event); when false, it is raised at once.
        /// Setting it to false raises the collected changes.
        /// </summary>
        public bool EnableAsyncUpdates
        {
            get { return this.enableAsyncUpdates; }
            set
            {
                this.enableAsyncUpdates = value;
                if (!value)
                    this.RaisePendingChanges();
            }
        }

        /// <inheritdoc />
        public event AssociationChangedEventHandler AssociationChanged;

        /// <summary>
        /// Creates the exchange for the components and resources of a project
        /// </summary>
        /// <param name="componentFactory">The components of the project</param>
        /// <param name="assetManager">The resources of the project</param>
        public ComponentGeometryExchange(ComponentFactory componentFactory, AssetManager assetManager)
        {
            this.componentFactory = componentFactory ?? throw new ArgumentNullException(nameof(componentFactory));
            this.assetManager = assetManager ?? throw new ArgumentNullException(nameof(assetManager));
            this.NetworkCommunicator = new NetworkGeometryExchange(this);
        }

        #region Components

        /// <inheritdoc />
        public IEnumerable<SimComponent> GetComponents(BaseGeometry geometry)
        {
            if (geometry == null)
                return Enumerable.Empty<SimComponent>();

            var reference = this.ReferenceOf(geometry);
            if (reference == GeometricReference.Empty)
                return Enumerable.Empty<SimComponent>();
            return this.componentFactory.GetAllComponents().Where(c => c.GeometryInstances.Any(g => g.GeomRef == reference)).ToList();
        }

        /// <inheritdoc />
        public void Associate(SimComponent component, BaseGeometry geometry)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (geometry == null) throw new ArgumentNullException(nameof(geometry));

            var reference = this.ReferenceOf(geometry);
            if (reference == GeometricReference.Empty)
                throw new InvalidOperationException("The geometry does not belong to a geometry file of the project");
            if (component.GeometryInstances.Any(g => g.GeomRef == reference))
                return;

            var instance = new GeometricRelationship(geometry.Name, RelationTypeOf(geometry), reference);
            instance.Component = component;
            component.GeometryInstances.Add(instance);
            this.OnAssociationChanged(geometry);
        }

        /// <inheritdoc />
        public void Disassociate(SimComponent component, BaseGeometry geometry)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (geometry == null) throw new ArgumentNullException(nameof(geometry));

            var reference = this.ReferenceOf(geometry);
            var instances = component.GeometryInstances.Where(g => g.GeomRef == reference).ToList();
            if (instances.Count == 0)
                return;

            foreach (var instance in instances)
                component.GeometryInstances.Remove(instance);
            this.OnAssociationChanged(geometry);
        }

        /// <inheritdoc />
        public (double inner, double outer) GetFaceOffset(Face face)
        {
            double inner = 0.0, outer = 0.0;
            foreach (var component in this.GetComponents(face))
            {
                foreach (var parameter in component.ContainedParameters.Values)
                {
                    if (parameter == null)
                        continue;
                    if (parameter.Name == OFFSET_INNER_PARAMETER)
                        inner = Math.Max(inner, parameter.ValueCurrent);
                    else if (parameter.Name == OFFSET_OUTER_PARAMETER)
                        outer = Math.Max(outer, parameter.ValueCurrent);
                }
            }
            return (inner, outer);
        }

        #endregion

        #region Resource files

        /// <inheritdoc />
        public FileInfo GetFileFromResourceIndex(int index)
        {
            var entry = this.assetManager.GetResource(index) as ResourceFileEntry;
            if (entry == null || entry.CurrentFullPath == ResourceEntry.UnknownPath)
                return null;
            return new FileInfo(entry.CurrentFullPath);
        }

        /// <inheritdoc />
        public int GetResourceFileIndex(FileInfo file)
        {
            if (file == null)
                return -1;
            var entry = this.assetManager.GetAllResources().OfType<ResourceFileEntry>()
                .FirstOrDefault(x => ResourcePathCollection.SamePath(x.CurrentFullPath, file.FullName));
            return entry == null ? -1 : entry.Key;
        }

        /// <inheritdoc />
        public bool ResourceFileExists(FileInfo file)
        {
            return this.GetResourceFileIndex(file) >= 0;
        }

        /// <summary>
        /// Adds a file as resource: as contained resource when it lies in the project's folder (in the resource folder that
        /// stands for its folder), as linked resource otherwise. A file outside of all link folders gets its folder added as
        /// link folder.
        /// </summary>
        public int AddResourceFile(FileInfo file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));

            var existing = this.GetResourceFileIndex(file);
            if (existing >= 0)
                return existing;

            var role = this.componentFactory.CalculatorRole;
            var location = this.assetManager.CanLinkAsResource(file);
            if (location.HasFlag(ResourceLocationError.InOutputFolder))
            {
                ResourceDirectoryEntry parent = null;
                if (!ResourcePathCollection.SamePath(file.DirectoryName, this.assetManager.WorkingDirectory.FullName))
                {
                    parent = this.assetManager.GetAllResources().OfType<ResourceDirectoryEntry>()
                        .FirstOrDefault(x => ResourcePathCollection.SamePath(x.CurrentFullPath, file.DirectoryName));
                    if (parent == null)
                        throw new ArgumentException("The folder of the file is no resource folder of the project", nameof(file));
                }
                return this.assetManager.AddContainedResourceFile(file, parent, role).Key;
            }

            if (location.HasFlag(ResourceLocationError.NotUnderLinkedFolder))
                this.assetManager.PathsToResourceFiles.Add(file.DirectoryName);
            return this.assetManager.AddLinkedResourceFile(file, null, role).Key;
        }

        #endregion

        #region Helpers

        private GeometricReference ReferenceOf(BaseGeometry geometry)
        {
            var file = geometry.ModelGeometry?.Model?.File;
            int index = this.GetResourceFileIndex(file);
            if (index < 0)
                return GeometricReference.Empty;
            return new GeometricReference(index, geometry.Id);
        }

        private static GeometryRelationType RelationTypeOf(BaseGeometry geometry)
        {
            if (geometry is Volume)
                return GeometryRelationType.Describes3D;
            if (geometry is Face)
                return GeometryRelationType.Describes2D;
            if (geometry is Edge || geometry is EdgeLoop || geometry is Polyline)
                return GeometryRelationType.Describes1D;
            if (geometry is Vertex)
                return GeometryRelationType.Describes0D;
            return GeometryRelationType.Undefined;
        }

        private void OnAssociationChanged(BaseGeometry geometry)
        {
            var context = SynchronizationContext.Current;
            lock (this.pendingChanges)
            {
                if (!this.pendingChanges.Contains(geometry))
                    this.pendingChanges.Add(geometry);
                if (this.enableAsyncUpdates && context != null)
                {
                    if (this.pendingChanges.Count == 1)
                        context.Post(x => this.RaisePendingChanges(), null);
                    return;
                }
            }
            this.RaisePendingChanges();
        }

        private void RaisePendingChanges()
        {
            List<BaseGeometry> changed;
            lock (this.pendingChanges)
            {
                if (this.pendingChanges.Count == 0)
                    return;
                changed = this.pendingChanges.ToList();
                this.pendingChanges.Clear();
            }
            this.AssociationChanged?.Invoke(this, changed);
        }

        #endregion
    }
}
