using System.Collections.Generic;

namespace ParameterStructure.SitePlanner.ValueMapping.Prefilters
{
    /// <summary>
    /// A prefilter that picks the value at one step of the time line
    /// </summary>
    public interface IValueTimelinePrefilter : IValuePrefilter
    {
        /// <summary>
        /// Sets the names of the time steps. The current step is kept when it still exists, otherwise the last step is taken.
        /// </summary>
        /// <param name="headers">The names of the time steps, in order</param>
        void SetRange(List<string> headers);
    }
}
