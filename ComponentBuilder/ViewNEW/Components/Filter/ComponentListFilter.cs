using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.Components.Parameters;
using ParameterStructure.Parameter;
using SIMULTAN.UI.Filters;

namespace ComponentBuilder.ViewNEW.Components.Filter
{
    /// <summary>
    /// Base filter for Component lists.
    /// Components are tested against a component list and the filter is chained to the next one in the list.
    /// This allows for Component and Parameter filters
    /// </summary>
    public class ComponentListFilter : ChainableFilter<BaseComponentListVM>
    {
        private IFilter<ParameterStructure.Component.Component> componentFilter;
        private IFilter<ParameterStructure.Parameter.Parameter> parameterFilter;

        /// <summary>
        /// Creates a new ComponentListFilter
        /// </summary>
        /// <param name="componentFilter">Filter to match Components, or null to ignore</param>
        /// <param name="parameterFilter">Filter to match Parameters, or null to ignore</param>
        /// <param name="chainedFilter">Filter for the next item in the list</param>
        public ComponentListFilter(IFilter<ParameterStructure.Component.Component> componentFilter,
                                   IFilter<ParameterStructure.Parameter.Parameter> parameterFilter,
                                   IFilter<BaseComponentListVM> chainedFilter = null)
            : base(chainedFilter)
        {
            this.componentFilter = componentFilter;
            this.parameterFilter = parameterFilter;
        }

        /// <summary>
        /// Components are tested by the component filter and parameters by the parameter filter.
        /// Other row types, or a kind whose filter is null, do not match.
        /// </summary>
        protected override bool IsMatchInternal(BaseComponentListVM item)
        {
            if (componentFilter != null && item is ComponentListComponentVM componentListComponent)
                return componentFilter.IsMatch(componentListComponent.Component);

            if (parameterFilter != null && item is ComponentListParameterVM componentListParameter)
                return parameterFilter.IsMatch(componentListParameter.Parameter);

            return false;
        }

        public override bool IsExpansionPreserving => false;
    }
}
