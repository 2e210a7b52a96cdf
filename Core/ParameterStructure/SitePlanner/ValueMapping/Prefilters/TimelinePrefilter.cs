/*
 * Picks a single value from a building's time line: SetRange stores the step names and clamps the
 * shared Current index to them, and Filter walks the values up to that index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ParameterStructure.SitePlanner.ValueMapping.Prefilters
{
    /// <summary>
    /// Picks the value at the current time step (<see cref="TimelinePrefilterParameters.Current"/>)
    /// </summary>
    public class TimelinePrefilter : BasePrefilter<TimelinePrefilterParameters>, IValueTimelinePrefilter
    {
        /// <summary>
        /// Creates a new prefilter at time step 0
        /// </summary>
        public TimelinePrefilter() : base(new TimelinePrefilterParameters())
        { }

        /// <inheritdoc />
        public override double Filter(IEnumerable<double> values)
        {
            int current = this.DerivedParameters.Current;
            if (current < 0)
                return double.NaN;

            // Counts while enumerating, so the values need not be a list; with Current 2, the
            // values 5, 7, 9 give 9, and fewer than three values give NaN.
            int index = 0;
            foreach (var value in values)
            {
                if (index == current)
                    return value;
                index++;
            }
            return double.NaN;
        }

        /// <inheritdoc />
        public void SetRange(List<string> headers)
        {
            this.DerivedParameters.Headers = new ObservableCollection<string>(headers);
            // Clamps to the last step, e.g. Current 5 with three headers becomes 2; with no
            // headers, Min gives -1 and Max lifts it to 0.
            this.DerivedParameters.Current = Math.Max(0, Math.Min(this.DerivedParameters.Current, headers.Count - 1));
        }
    }
}
