/*
 * Wraps an aggregation prefilter for display, picking its localized name from the concrete filter
 * type before the base constructor stores it.
 */
using ParameterStructure.SitePlanner.ValueMapping.Prefilters;
using SIMULTAN;
using System;

namespace SitePlanner.ValueMapping.Prefilters
{
    public class AggregationPrefilterVM : ValuePrefilterVM
    {
        public AggregationPrefilterVM(AggregationPrefilter prefilter) : base(prefilter, GetNameForFilterType(prefilter))
        {
        }

        private static string GetNameForFilterType(AggregationPrefilter prefilter)
        {
            if (prefilter is MaximumPrefilter)
                return Lang.SP_PREFILTERING_METHOD_MAX;
            if (prefilter is MinimumPrefilter)
                return Lang.SP_PREFILTERING_METHOD_MIN;
            if (prefilter is AveragePrefilter)
                return Lang.SP_PREFILTERING_METHOD_AVG;
            // Any other AggregationPrefilter subtype makes construction fail here, because the
            // name is computed inside the base-constructor call.
            throw new ArgumentException("no registered name for given prefilter type");
        }
    }
}
