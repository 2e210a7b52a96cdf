using SIMULTAN.Util;
using System.Windows.Media;

namespace ParameterStructure.SitePlanner.ValueMapping.Maps
{
    /// <summary>
    /// A value with a colour; marker based colour maps compute colours from their markers
    /// </summary>
    public class ColorMapMarker : PropertyChangedBase
    {
        public double Value
        {
            get { return this.value; }
            set { this.SetProperty(ref this.value, value); }
        }
        private double value;

        /// <summary>
        /// The colour at the value
        /// </summary>
        public Color Color
        {
            get { return this.argb.ArgbToColor(); }
            set { this.ColorArgb = value.ToArgb(); }
        }

        /// <summary>
        /// The colour at the value as 0xAARRGGBB
        /// </summary>
        public uint ColorArgb
        {
            get { return this.argb; }
            set
            {
                if (this.SetProperty(ref this.argb, value))
                    this.NotifyPropertyChanged(nameof(Color));
            }
        }
        private uint argb;

        /// <summary>
        /// Creates a new marker
        /// </summary>
        /// <param name="colorArgb">The colour as 0xAARRGGBB</param>
        public ColorMapMarker(double value, uint colorArgb)
        {
            this.value = value;
            this.argb = colorArgb;
        }
    }
}
