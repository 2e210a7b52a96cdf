/*
 * Wraps one GeoReference for display. It forwards name and reference point changes as
 * notifications for its own text properties, and asks the manager for a debounced consistency
 * check when a vertex position or reference point changes.
 */
using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model.Geometry;
using SIMULTAN.Util;
using SIMULTAN.Util.Localize;
using System.ComponentModel;
using System.Windows.Media.Media3D;
using static SIMULTAN.Lang;

namespace GeometryViewer.View.GeoReferences
{
    public class GeoReferenceVM : INotifyPropertyChanged
    {
        public GeoReference Reference { get; private set; }
        private GeoReferenceManagerVM parentVM;

        public GeoReferenceVM(GeoReference reference, GeoReferenceManagerVM parentVM)
        {
            this.parentVM = parentVM;
            this.Reference = reference;
            this.Reference.PropertyChanged += Reference_PropertyChanged;
            this.Reference.Vertex.PropertyChanged += Vertex_PropertyChanged;
        }

        /// <summary>
        /// A vertex rename only refreshes VertexName. A position change affects consistency but
        /// none of this class's texts, so it only triggers the check.
        /// </summary>
        private void Vertex_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BaseGeometry.Name))
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.VertexName)));
            else if (e.PropertyName == nameof(Vertex.Position))
                this.parentVM.EvaluateConsistency();
        }

        /// <summary>
        /// Changes to other reference properties are ignored.
        /// </summary>
        private void Reference_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GeoReference.ReferencePoint))
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Position)));
                this.parentVM.EvaluateConsistency();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ModelName => this.Reference.Vertex.ModelGeometry.Model.Name;

        /// <summary>
        /// Shows the vertex name together with its Id.
        /// </summary>
        public string VertexName => string.Format(GEO_GEOREF_VERTEX_FORMAT, this.Reference.Vertex.Name, this.Reference.Vertex.Id);

        /// <summary>
        /// Formats the three reference point components with the UI culture.
        /// </summary>
        public string Position => string.Format(LocalizationProvider.Instance.UICulture, GEO_VEC3_FORMAT, this.Reference.ReferencePoint.X, this.Reference.ReferencePoint.Y, this.Reference.ReferencePoint.Z);
    }
}
