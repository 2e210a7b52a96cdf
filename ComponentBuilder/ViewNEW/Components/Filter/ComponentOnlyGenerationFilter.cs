/*
 * Matches only the exact type ComponentListComponentVM. Every other Type, including derived types,
 * is rejected because the comparison uses equality.
 */
using ComponentBuilder.ViewNEW.Components.Components;
using SIMULTAN.UI.Filters;
using System;

namespace ComponentBuilder.ViewNEW.Components.Filter
{
    public class ComponentOnlyGenerationFilter : BaseFilter<Type>
    {
        protected override bool IsMatchInternal(Type componentListItem)
        {
            if (componentListItem == typeof(ComponentListComponentVM))
                return true;

            return false;
        }
    }
}
