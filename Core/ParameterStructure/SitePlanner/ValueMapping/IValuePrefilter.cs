using System;
using System.Collections.Generic;

namespace ParameterStructure.SitePlanner.ValueMapping
{
    /// <summary>
    /// Turns the values of one building (one line of the value table, see <see cref="ComponentIndexUsage"/>)
    /// into the single value that is mapped to a colour
    /// </summary>
    public interface IValuePrefilter
    {
        /// <summary>
        /// Computes the value for a building
        /// </summary>
        /// <param name="values">The values of the building along the time line</param>
        /// <returns>The value, NaN when there is none</returns>
        double Filter(IEnumerable<double> values);

        /// <summary>
        /// Raised when a setting changed that changes the result of <see cref="Filter"/>
        /// </summary>
        event EventHandler FilterParametersChanged;
    }
}
