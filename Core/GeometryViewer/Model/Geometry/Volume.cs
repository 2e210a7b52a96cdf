using GeometryViewer.Algorithms.Geometric;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// A closed space bounded by faces
    /// </summary>
    public class Volume : BaseGeometry
    {
        /// <summary>
        /// The faces of the volume with their outward orientation
        /// </summary>
        public ObservableCollection<PFace> Faces { get; }

        /// <summary>
        /// Creates a new volume with a new id and adds it to the model. The outward side of each face is determined.
        /// </summary>
        /// <param name="faces">The bounding faces</param>
        public Volume(Layer layer, IEnumerable<Face> faces) : this(layer.Model.GetFreeId(), layer, null, faces) { }

        /// <summary>
        /// Creates a new volume with the given id and adds it to the model. The outward side of each face is determined.
        /// </summary>
        /// <param name="name">The name (null for a default name)</param>
        /// <param name="faces">The bounding faces</param>
        public Volume(ulong id, Layer layer, string name, IEnumerable<Face> faces) : base(id, layer, name)
        {
            if (faces == null)
                throw new ArgumentNullException(nameof(faces));

            var faceList = faces.Distinct().ToList();
            var orientations = VolumeAlgorithms.OutwardOrientations(faceList);
            this.Faces = new ObservableCollection<PFace>(faceList.Select((f, i) => new PFace(f, this, orientations[i])));
            this.Faces.CollectionChanged += Faces_CollectionChanged;
            AddToModel();
        }

        private void Faces_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsInModel)
            {
                if (e.OldItems != null)
                    foreach (PFace pf in e.OldItems)
                        pf.Face.PFaces.Remove(pf);
                RegisterReferences();
            }

            var orientations = VolumeAlgorithms.OutwardOrientations(Faces.Select(x => x.Face).ToList());
            for (int i = 0; i < Faces.Count; i++)
                Faces[i].Orientation = orientations[i];

            NotifyPropertyChanged(nameof(Faces));
            NotifyShapeChanged();
        }

        /// <inheritdoc />
        protected override void RegisterReferences()
        {
            foreach (var pf in Faces)
                if (!pf.Face.PFaces.Contains(pf))
                    pf.Face.PFaces.Add(pf);
        }

        /// <inheritdoc />
        protected override void UnregisterReferences()
        {
            foreach (var pf in Faces)
                pf.Face.PFaces.Remove(pf);
        }
    }
}
