using System.ComponentModel;
using System.Windows.Media;

namespace ParameterStructure.SitePlanner.ValueMapping.Maps
{
    /// <summary>
    /// A value with a colour; marker based colour maps compute colours from their markers
    /// </summary>
    public class ColorMapMarker : INotifyPropertyChanged
    {
        /// <summary>
        /// The value
        /// </summary>
        public double Value
        {
            get { return this.value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    this.NotifyPropertyChanged(nameof(Value));
                }
            }
        }
        private double value;

        /// <summary>
        /// The colour at the value
        /// </summary>
        public Color Color
        {
            get { return Color.FromArgb((byte)(this.argb >> 24), (byte)(this.argb >> 16), (byte)(this.argb >> 8), (byte)this.argb); }
            set { this.ColorArgb = ((uint)value.A << 24) | ((uint)value.R << 16) | ((uint)value.G << 8) | value.B; }
        }

        /// <summary>
        /// The colour at the value as 0xAARRGGBB
        /// </summary>
        public uint ColorArgb
        {
            get { return this.argb; }
            set
            {
                if (this.argb != value)
                {
                    this.argb = value;
                    this.NotifyPropertyChanged(nameof(ColorArgb));
                    this.NotifyPropertyChanged(nameof(Color));
                }
            }
        }
        private uint argb;

        /// <summary>
        /// Creates a new marker
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="colorArgb">The colour as 0xAARRGGBB</param>
        public ColorMapMarker(double value, uint colorArgb)
        {
            this.value = value;
            this.argb = colorArgb;
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
