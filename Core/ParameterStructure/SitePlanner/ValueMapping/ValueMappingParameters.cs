using ParameterStructure.SitePlanner.ValueMapping.Maps;
using ParameterStructure.SitePlanner.ValueMapping.Prefilters;
using ParameterStructure.Values;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace ParameterStructure.SitePlanner.ValueMapping
{
    /// <summary>
    /// How the values of a table are turned into building colours: the table, how a building's component index
    /// addresses it (<see cref="ComponentIndexUsage"/>), the prefilter that turns a building's values into one value,
    /// and the colour map that turns that value into a colour. All colour maps and prefilters that can be chosen are
    /// registered here, so switching back restores their settings.
    /// </summary>
    public class ValueMappingParameters : PropertyChangedBase
    {
        #region Properties

        /// <summary>
        /// The table holding the values
        /// </summary>
        public MultiValueBigTable ValueTable { get; }

        /// <summary>
        /// How a component index addresses the table
        /// </summary>
        public ComponentIndexUsage ComponentIndexUsage
        {
            get { return this.componentIndexUsage; }
            set
            {
                if (this.SetProperty(ref this.componentIndexUsage, value))
                    this.OnParametersChanged();
            }
        }
        private ComponentIndexUsage componentIndexUsage = ComponentIndexUsage.LinkedColumn;

        /// <summary>
        /// The colour maps that can be chosen
        /// </summary>
        public ReadOnlyCollection<IValueToColorMap> RegisteredColorMaps { get; }

        /// <summary>
        /// The prefilters that can be chosen
        /// </summary>
        public ReadOnlyCollection<IValuePrefilter> RegisteredValuePrefilters { get; }

        /// <summary>
        /// The chosen colour map, one of <see cref="RegisteredColorMaps"/>
        /// </summary>
        public IValueToColorMap ValueToColorMap
        {
            get { return this.valueToColorMap; }
            set
            {
                if (this.valueToColorMap != value)
                {
                    if (value == null || !this.RegisteredColorMaps.Contains(value))
                        throw new ArgumentException("The colour map is not registered", nameof(value));
                    this.valueToColorMap = value;
                    this.NotifyPropertyChanged(nameof(ValueToColorMap));
                    this.OnParametersChanged();
                }
            }
        }
        private IValueToColorMap valueToColorMap;

        /// <summary>
        /// The chosen prefilter, one of <see cref="RegisteredValuePrefilters"/>
        /// </summary>
        public IValuePrefilter ValuePreFilter
        {
            get { return this.valuePreFilter; }
            set
            {
                if (this.valuePreFilter != value)
                {
                    if (value == null || !this.RegisteredValuePrefilters.Contains(value))
                        throw new ArgumentException("The prefilter is not registered", nameof(value));
                    this.valuePreFilter = value;
                    this.NotifyPropertyChanged(nameof(ValuePreFilter));
                    this.OnParametersChanged();
                }
            }
        }
        private IValuePrefilter valuePreFilter;

        /// <summary>
        /// Raised when anything changed that changes the computed colours (including the settings of the
        /// chosen colour map and prefilter)
        /// </summary>
        public event EventHandler ParametersChanged;

        #endregion

        /// <summary>
        /// Creates the parameters for a table with a threshold map and a gradient map, and a timeline, minimum,
        /// maximum and average prefilter. The gradient map and the timeline prefilter are chosen.
        /// </summary>
        /// <param name="table">The table holding the values</param>
        public ValueMappingParameters(MultiValueBigTable table)
            : this(table, new IValueToColorMap[] { new MultiThresholdColorMap(), new MultiLinearGradientColorMap() },
                  new IValuePrefilter[] { new TimelinePrefilter(), new MinimumPrefilter(), new MaximumPrefilter(), new AveragePrefilter() }, 1, 0)
        { }

        /// <summary>
        /// Creates the parameters
        /// </summary>
        /// <param name="table">The table holding the values</param>
        /// <param name="colorMaps">The colour maps that can be chosen (at least one)</param>
        /// <param name="prefilters">The prefilters that can be chosen (at least one)</param>
        /// <param name="colorMapIndex">The index of the chosen colour map</param>
        /// <param name="prefilterIndex">The index of the chosen prefilter</param>
        public ValueMappingParameters(MultiValueBigTable table, IEnumerable<IValueToColorMap> colorMaps, IEnumerable<IValuePrefilter> prefilters,
            int colorMapIndex, int prefilterIndex)
        {
            this.ValueTable = table ?? throw new ArgumentNullException(nameof(table));
            this.RegisteredColorMaps = new ReadOnlyCollection<IValueToColorMap>(colorMaps.ToList());
            this.RegisteredValuePrefilters = new ReadOnlyCollection<IValuePrefilter>(prefilters.ToList());

            this.valueToColorMap = this.RegisteredColorMaps[colorMapIndex];
            this.valuePreFilter = this.RegisteredValuePrefilters[prefilterIndex];

            foreach (var map in this.RegisteredColorMaps)
                map.ColorMapParametersChanged += (s, e) => { if (s == this.valueToColorMap) this.OnParametersChanged(); };
            foreach (var filter in this.RegisteredValuePrefilters)
                filter.FilterParametersChanged += (s, e) => { if (s == this.valuePreFilter) this.OnParametersChanged(); };
        }

        #region Mapping

        /// <summary>
        /// The values of the line of the table that a component index picks (see <see cref="ComponentIndexUsage"/>)
        /// </summary>
        /// <returns>The values along the time line, empty when the index lies outside the table</returns>
        public List<double> GetValues(int componentIndex)
        {
            int rows = this.ValueTable.RowHeaders.Count;
            int columns = this.ValueTable.ColumnHeaders.Count;
            var values = new List<double>();

            if (this.ComponentIndexUsage == ComponentIndexUsage.LinkedColumn)
            {
                if (componentIndex >= 0 && componentIndex < rows)
                    for (int c = 0; c < columns; c++)
                        values.Add(this.ValueTable[componentIndex, c]);
            }
            else
            {
                if (componentIndex >= 0 && componentIndex < columns)
                    for (int r = 0; r < rows; r++)
                        values.Add(this.ValueTable[r, componentIndex]);
            }
            return values;
        }

        /// <summary>
        /// The value of a component index after the chosen prefilter
        /// </summary>
        /// <returns>The value, NaN when there is none</returns>
        public double GetValue(int componentIndex)
        {
            return this.ValuePreFilter.Filter(this.GetValues(componentIndex));
        }

        /// <summary>
        /// The colour of a component index: its value after the chosen prefilter, mapped by the chosen colour map
        /// </summary>
        public Color GetColor(int componentIndex)
        {
            return this.ValueToColorMap.Map(this.GetValue(componentIndex));
        }

        #endregion

        private void OnParametersChanged()
        {
            this.ParametersChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
