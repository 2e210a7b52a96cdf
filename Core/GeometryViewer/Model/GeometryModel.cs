using GeometryViewer.Model.Geometry;
using SIMULTAN.Util;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace GeometryViewer.Model
{
    /// <summary>
    /// Event arguments for events that concern a whole <see cref="GeometryModel"/>
    /// </summary>
    public class GeometryModelEventArgs : EventArgs
    {
        public GeometryModel Model { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        public GeometryModelEventArgs(GeometryModel model)
        {
            this.Model = model;
        }
    }

    /// <summary>
    /// Event arguments for <see cref="GeometryModel.Replaced"/>
    /// </summary>
    public class GeometryModelReplacedEventArgs : EventArgs
    {
        /// <summary>
        /// The geometry before the replacement
        /// </summary>
        public GeometryModelData OldGeometry { get; }
        /// <summary>
        /// The geometry after the replacement
        /// </summary>
        public GeometryModelData NewGeometry { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        public GeometryModelReplacedEventArgs(GeometryModelData oldGeometry, GeometryModelData newGeometry)
        {
            this.OldGeometry = oldGeometry;
            this.NewGeometry = newGeometry;
        }
    }

    /// <summary>
    /// A geometry model stored in one file: its geometry, its permissions and the models linked into it
    /// </summary>
    public class GeometryModel : PropertyChangedBase
    {
        private string name;
        private FileInfo file;
        private GeometryModelData geometry;

        /// <summary>
        /// Raised after <see cref="Geometry"/> has been replaced by another <see cref="GeometryModelData"/>
        /// </summary>
        public event EventHandler<GeometryModelReplacedEventArgs> Replaced;

        /// <summary>
        /// The unique id of the model
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// The name of the model
        /// </summary>
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        /// <summary>
        /// The file the model is stored in
        /// </summary>
        public FileInfo File
        {
            get { return file; }
            set { SetProperty(ref file, value); }
        }

        /// <summary>
        /// What the user may change in this model
        /// </summary>
        public OperationPermission Permissions { get; }

        /// <summary>
        /// The geometry of the model. Setting it replaces the whole geometry and raises <see cref="Replaced"/>.
        /// </summary>
        public GeometryModelData Geometry
        {
            get { return geometry; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (geometry != value)
                {
                    var old = geometry;
                    if (old != null && old.Model == this)
                        old.Model = null;

                    geometry = value;
                    geometry.Model = this;

                    NotifyPropertyChanged(nameof(Geometry));
                    Replaced?.Invoke(this, new GeometryModelReplacedEventArgs(old, geometry));
                }
            }
        }

        /// <summary>
        /// The models linked into this model
        /// </summary>
        public ObservableCollection<GeometryModel> LinkedModels { get; }

        /// <summary>
        /// Creates a new geometry model
        /// </summary>
        /// <param name="id">The id of the model</param>
        /// <param name="name">The name of the model</param>
        /// <param name="file">The file in which the model is stored</param>
        /// <param name="permissions">What the user may change</param>
        /// <param name="geometry">The geometry of the model</param>
        public GeometryModel(Guid id, string name, FileInfo file, OperationPermission permissions, GeometryModelData geometry)
        {
            if (geometry == null)
                throw new ArgumentNullException(nameof(geometry));

            this.Id = id;
            this.name = name;
            this.file = file;
            this.Permissions = permissions ?? OperationPermission.None;
            this.LinkedModels = new ObservableCollection<GeometryModel>();

            this.geometry = geometry;
            this.geometry.Model = this;
        }
    }
}
