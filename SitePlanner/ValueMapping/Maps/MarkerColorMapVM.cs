/*
 * Wraps a marker-based color map for the UI. It exposes the map's marker collection directly from
 * its derived parameters and picks a display mode for the threshold control from the map's
 * concrete type.
 */
using System.Collections.ObjectModel;
using ParameterStructure.SitePlanner.ValueMapping;
using ParameterStructure.SitePlanner.ValueMapping.Maps;
using SIMULTAN.UI.Controls;

namespace SitePlanner.ValueMapping.Maps
{
    public class MarkerColorMapVM : ValueToColorMapVM
    {
        /// <summary>
        /// Casts the base class's stored map back to its marker-parameter type. This holds because
        /// the constructor accepts only that type.
        /// </summary>
        private BaseColorMap<MarkerColorMapParameters> ColorMap => (BaseColorMap<MarkerColorMapParameters>)ValueToColorMap;

        public MultiThresholdColorMapControl.Mode MarkerMode { get; private set; }
        public ObservableCollection<ColorMapMarker> Markers => ColorMap.DerivedParameters.Markers;

        public MarkerColorMapVM(BaseColorMap<MarkerColorMapParameters> cm, string name) : base(cm, name)
        {
            // A map that matches neither type leaves MarkerMode at the enum's default value.
            if (cm is MultiThresholdColorMap)
            {
                MarkerMode = SIMULTAN.UI.Controls.MultiThresholdColorMapControl.Mode.Noted;
            }
            else if (cm is MultiLinearGradientColorMap)
            {
                MarkerMode = SIMULTAN.UI.Controls.MultiThresholdColorMapControl.Mode.Positioned;
            }
        }
    }
}
