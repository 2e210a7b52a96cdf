/*
 * Matches only ComponentListParameterVM items and rejects every other list item. It takes no
 * chained filter and reports itself as not expansion preserving.
 */
using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.Components.Parameters;
using SIMULTAN.UI.Filters;

namespace ComponentBuilder.ViewNEW.Components.Filter
{
    public class ComponentListParameterFilter : BaseFilter<BaseComponentListVM>
    {
        protected override bool IsMatchInternal(BaseComponentListVM item)
        {
            if (item is ComponentListParameterVM)
                return true;
            else
                return false;
        }

        public override bool IsExpansionPreserving => false;
    }
}
