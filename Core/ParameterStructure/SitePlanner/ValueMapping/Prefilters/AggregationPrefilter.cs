using System;
using System.Collections.Generic;
using System.Linq;

namespace ParameterStructure.SitePlanner.ValueMapping.Prefilters
{
    /// <summary>
    /// Base class of prefilters that combine all values of a building's time line into one. NaN values are skipped;
    /// the result is NaN when no value is left.
    /// </summary>
    public abstract class AggregationPrefilter : IValuePrefilter
    {
        /// <inheritdoc />
        public double Filter(IEnumerable<double> values)
        {
            var valid = values.Where(x => !double.IsNaN(x)).ToList();
            if (valid.Count == 0)
                return double.NaN;
            return this.Aggregate(valid);
        }

        /// <summary>
        /// Combines the values
        /// </summary>
        /// <param name="values">The values, at least one, none of them NaN</param>
        protected abstract double Aggregate(List<double> values);

        /// <summary>
        /// Aggregations have no settings; the event is never raised
        /// </summary>
        public event EventHandler FilterParametersChanged { add { } remove { } }
    }

    /// <summary>
    /// The smallest value of the time line
    /// </summary>
    public class MinimumPrefilter : AggregationPrefilter
    {
        /// <inheritdoc />
        protected override double Aggregate(List<double> values) => values.Min();
    }

    /// <summary>
    /// The largest value of the time line
    /// </summary>
    public class MaximumPrefilter : AggregationPrefilter
    {
        /// <inheritdoc />
        protected override double Aggregate(List<double> values) => values.Max();
    }

    /// <summary>
    /// The average of the values of the time line
    /// </summary>
    public class AveragePrefilter : AggregationPrefilter
    {
        /// <inheritdoc />
        protected override double Aggregate(List<double> values) => values.Average();
    }
}
