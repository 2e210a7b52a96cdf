using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ParameterStructure.SitePlanner.ValueMapping
{
    /// <summary>
    /// Base class of prefilters whose settings are held in a parameters object
    /// </summary>
    public abstract class BasePrefilter<TParameters> : IValuePrefilter where TParameters : INotifyPropertyChanged
    {
        /// <summary>
        /// The settings of the prefilter
        /// </summary>
        public TParameters DerivedParameters { get; }

        /// <inheritdoc />
        public event EventHandler FilterParametersChanged;

        /// <summary>
        /// Initializes the prefilter
        /// </summary>
        /// <param name="parameters">The settings</param>
        protected BasePrefilter(TParameters parameters)
        {
            this.DerivedParameters = parameters;
            this.DerivedParameters.PropertyChanged += (s, e) => this.FilterParametersChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public abstract double Filter(IEnumerable<double> values);
    }
}
