/*
 * Matches every Type it is given, so no item type is excluded.
 */
using SIMULTAN.UI.Filters;
using System;

namespace ComponentBuilder.ViewNEW.Components.Filter
{
    public class ComponentListDefaultGenerationFilter : BaseFilter<Type>
    {
        protected override bool IsMatchInternal(Type componentListItem)
        {
            return true;
        }
    }
}
