using SIMULTAN.Util;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ParameterStructure.SitePlanner.ValueMapping.Maps
{
    /// <summary>
    /// The settings of marker based colour maps: the markers. Adding, removing or changing a marker is announced
    /// as a change of <see cref="Markers"/>.
    /// </summary>
    public class MarkerColorMapParameters : PropertyChangedBase
    {
        /// <summary>
        /// The markers, in any order
        /// </summary>
        public ObservableCollection<ColorMapMarker> Markers { get; }

        /// <summary>
        /// Creates settings with the given markers
        /// </summary>
        public MarkerColorMapParameters(IEnumerable<ColorMapMarker> markers)
        {
            this.Markers = new ObservableCollection<ColorMapMarker>();
            this.Markers.CollectionChanged += this.Markers_CollectionChanged;
            foreach (var marker in markers)
                this.Markers.Add(marker);
        }

        /// <summary>
        /// Creates settings with three markers: blue at 0, yellow at 50, red at 100
        /// </summary>
        public MarkerColorMapParameters()
            : this(new[] { new ColorMapMarker(0, 0xFF0000FF), new ColorMapMarker(50, 0xFFFFFF00), new ColorMapMarker(100, 0xFFFF0000) })
        { }

        /// <summary>
        /// The markers ordered by value
        /// </summary>
        public List<ColorMapMarker> SortedMarkers()
        {
            return this.Markers.OrderBy(x => x.Value).ToList();
        }

        private void Markers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (ColorMapMarker marker in e.OldItems)
                    marker.PropertyChanged -= this.Marker_PropertyChanged;
            if (e.NewItems != null)
                foreach (ColorMapMarker marker in e.NewItems)
                    marker.PropertyChanged += this.Marker_PropertyChanged;
            this.NotifyPropertyChanged(nameof(Markers));
        }

        private void Marker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged(nameof(Markers));
        }
    }
}
