using SIMULTAN.Util;
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace ParameterStructure.SitePlanner.ValueMapping
{
    /// <summary>
    /// Base class of colour maps whose settings are held in a parameters object
    /// </summary>
    public abstract class BaseColorMap<TParameters> : IValueToColorMap where TParameters : INotifyPropertyChanged
    {
        /// <summary>
        /// The settings of the map
        /// </summary>
        public TParameters DerivedParameters { get; }

        /// <inheritdoc />
        public event EventHandler ColorMapParametersChanged;

        /// <summary>
        /// Initializes the map
        /// </summary>
        /// <param name="parameters">The settings</param>
        protected BaseColorMap(TParameters parameters)
        {
            this.DerivedParameters = parameters;
            this.DerivedParameters.PropertyChanged += (s, e) => this.ColorMapParametersChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public Color Map(double value)
        {
            return this.MapArgb(value).ArgbToColor();
        }

        /// <summary>
        /// The colour of a value as 0xAARRGGBB
        /// </summary>
        public abstract uint MapArgb(double value);
    }
}
