/*
 * Matches exactly two types, ComponentListComponentVM and ComponentListParameterVM, compared by
 * equality. Derived types and all other list item types are rejected.
 */
using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.Components.Parameters;
using SIMULTAN.UI.Filters;
using System;

namespace ComponentBuilder.ViewNEW.Components.Filter
{
    public class ParameterGenerationFilter : BaseFilter<Type>
    {
        protected override bool IsMatchInternal(Type componentListItem)
        {
            if (componentListItem == typeof(ComponentListComponentVM))
                return true;
            else if (componentListItem == typeof(ComponentListParameterVM))
                return true;
            else
                return false;
        }
    }
}
