using System.Collections.Generic;

namespace ParameterStructure.SitePlanner.ValueMapping.Maps
{
    /// <summary>
    /// Each marker is a threshold: a value gets the colour of the marker with the largest value not above it.
    /// Values below all markers get the colour of the lowest marker. Without markers the colour is transparent (0).
    /// </summary>
    public class MultiThresholdColorMap : BaseColorMap<MarkerColorMapParameters>
    {
        /// <summary>
        /// Creates a map with the given settings
        /// </summary>
        public MultiThresholdColorMap(MarkerColorMapParameters parameters) : base(parameters)
        { }

        /// <summary>
        /// Creates a map with the default markers
        /// </summary>
        public MultiThresholdColorMap() : this(new MarkerColorMapParameters())
        { }

        /// <inheritdoc />
        public override uint MapArgb(double value)
        {
            List<ColorMapMarker> markers = this.DerivedParameters.SortedMarkers();
            if (markers.Count == 0)
                return 0;

            var result = markers[0].ColorArgb;
            foreach (var marker in markers)
            {
                if (marker.Value <= value)
                    result = marker.ColorArgb;
                else
                    break;
            }
            return result;
        }
    }
}
