using GeometryViewer.View.GeometryManager;
using SIMULTAN.UI.Filters;
using System.Text.RegularExpressions;

namespace GeometryViewer.View.Filter
{
    /// <summary>
    /// Filters the entries of the layer tree of the geometry manager (layers and geometry models) by their title
    /// </summary>
    public class GeometryRegexFilter : BaseRegexFilter<BaseLayerListVM>
    {
        /// <summary>
        /// Creates a new filter
        /// </summary>
        /// <param name="filter">The regular expression the title has to match</param>
        /// <param name="chainedFilter">A filter that has to match as well, or null</param>
        public GeometryRegexFilter(Regex filter, IFilter<BaseLayerListVM> chainedFilter = null) : base(filter, chainedFilter) { }

        /// <inheritdoc />
        protected override bool IsMatchInternal(BaseLayerListVM item)
        {
            string title = null;
            if (item is LayerVM layer)
                title = layer.Title;
            else if (item is GeometryModelVM model)
                title = model.Title;

            return title != null && this.Filter.IsMatch(title);
        }
    }
}
