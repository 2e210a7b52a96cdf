/*
 * Matches component list items with a predicate supplied by the caller, and passes an optional
 * chained filter to the base.
 */
using SIMULTAN.UI.Filters;
using System;

namespace ComponentBuilder.ViewNEW.Components.Filter
{
    /// <summary>
    /// Filter for Criteria that are not covered by the active filter types.
    /// </summary>
    public class ComponentListPredicateFilter : ChainableFilter<BaseComponentListVM>
    {
        private Predicate<BaseComponentListVM> predicate;

        public ComponentListPredicateFilter(Predicate<BaseComponentListVM> predicate,
                                            IFilter<BaseComponentListVM> chainedFilter = null)
            : base(chainedFilter)
        {
            this.predicate = predicate;
        }

        public override bool IsExpansionPreserving => false;

        protected override bool IsMatchInternal(BaseComponentListVM item)
        {
            // The predicate is called without a null check, so a filter built with a null
            // predicate throws on its first match.
            return predicate.Invoke(item);
        }
    }
}
