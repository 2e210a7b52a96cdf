using System;
using System.Windows.Media;

namespace ParameterStructure.SitePlanner.ValueMapping
{
    /// <summary>
    /// Maps a value to a colour
    /// </summary>
    public interface IValueToColorMap
    {
        /// <summary>
        /// The colour of a value
        /// </summary>
        Color Map(double value);

        /// <summary>
        /// Raised when a setting changed that changes the result of <see cref="Map"/>
        /// </summary>
        event EventHandler ColorMapParametersChanged;
    }
}
