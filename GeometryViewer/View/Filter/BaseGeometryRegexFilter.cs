using GeometryViewer.Model.Geometry;
using GeometryViewer.View.GeometryManager;
using SIMULTAN.UI.Filters;
using System.Text.RegularExpressions;

namespace GeometryViewer.View.Filter
{
    /// <summary>
    /// Filters geometries by their name. Accepts the geometries themselves and the
    /// <see cref="BaseGeometryVM"/>s of the geometry list
    /// </summary>
    public class BaseGeometryRegexFilter : BaseRegexFilter<BaseGeometry>, IFilter
    {
        /// <summary>
        /// Creates a new filter
        /// </summary>
        /// <param name="filter">The regular expression the name has to match</param>
        /// <param name="chainedFilter">A filter that has to match as well, or null</param>
        public BaseGeometryRegexFilter(Regex filter, IFilter<BaseGeometry> chainedFilter = null) : base(filter, chainedFilter) { }

        /// <inheritdoc />
        protected override bool IsMatchInternal(BaseGeometry item)
        {
            return item != null && item.Name != null && this.Filter.IsMatch(item.Name);
        }

        /// <summary>
        /// Matches geometries and the view models of geometries
        /// </summary>
        bool IFilter.IsMatch(object item)
        {
            if (item is BaseGeometryVM vm)
                return this.IsMatch(vm.Geometry);
            return this.IsMatch(item);
        }
    }
}
