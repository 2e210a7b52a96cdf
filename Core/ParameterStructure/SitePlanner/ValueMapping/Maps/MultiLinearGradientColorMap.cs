using System;
using System.Collections.Generic;

namespace ParameterStructure.SitePlanner.ValueMapping.Maps
{
    /// <summary>
    /// The colour changes linearly between neighbouring markers. Values below the lowest or above the highest marker
    /// get the colour of that marker. Without markers the colour is transparent (0).
    /// </summary>
    public class MultiLinearGradientColorMap : BaseColorMap<MarkerColorMapParameters>
    {
        /// <summary>
        /// Creates a map with the given settings
        /// </summary>
        public MultiLinearGradientColorMap(MarkerColorMapParameters parameters) : base(parameters)
        { }

        /// <summary>
        /// Creates a map with the default markers
        /// </summary>
        public MultiLinearGradientColorMap() : this(new MarkerColorMapParameters())
        { }

        /// <inheritdoc />
        public override uint MapArgb(double value)
        {
            List<ColorMapMarker> markers = this.DerivedParameters.SortedMarkers();
            if (markers.Count == 0)
                return 0;
            if (double.IsNaN(value) || value <= markers[0].Value)
                return markers[0].ColorArgb;

            for (int i = 1; i < markers.Count; i++)
            {
                var lower = markers[i - 1];
                var upper = markers[i];
                if (value <= upper.Value)
                {
                    double span = upper.Value - lower.Value;
                    double t = span <= 0 ? 1.0 : (value - lower.Value) / span;
                    uint result = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        uint from = (lower.ColorArgb >> shift) & 0xFF;
                        uint to = (upper.ColorArgb >> shift) & 0xFF;
                        result |= (uint)Math.Round(from + ((double)to - from) * t) << shift;
                    }
                    return result;
                }
            }
            return markers[markers.Count - 1].ColorArgb;
        }
    }
}
