/*
 * Matches component list items against the regular expression held by the base class. Components,
 * references and parameters match on name or description, calculations match on name only, and
 * placeholders, slots and assets never match. When a debugger is attached, a failed text match is
 * retried against the item's ID rendered as a string, so an item can also be found by its ID while
 * debugging. Any other item type throws NotSupportedException.
 */
using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.Components.Assets;
using ComponentBuilder.ViewNEW.Components.Calculations;
using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.Components.Parameters;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using SIMULTAN.UI.Filters;
using System;
using System.Text.RegularExpressions;

namespace ComponentBuilder.ViewNEW.Components.Filter
{
    public class ComponentListRegexFilter : BaseRegexFilter<BaseComponentListVM>
    {
        public ComponentListRegexFilter(Regex regex, IFilter<BaseComponentListVM> chainedFilter = null) : base(regex, chainedFilter) { }

        protected override bool IsMatchInternal(BaseComponentListVM componentListItem)
        {
            // With no regular expression set, no item matches.
            if (Filter == null)
                return false;

            if (componentListItem is ComponentListComponentVM cmpCmp)
            {
                // Both texts are tried, so a pattern that hits only the description still selects
                // the component.
                var match = Filter.IsMatch(cmpCmp.Name) || Filter.IsMatch(cmpCmp.Description);

                if (System.Diagnostics.Debugger.IsAttached)
                {
                    // Example: with a debugger attached, the pattern 42 matches a component whose
                    // name and description do not contain 42 but whose LocalId is 42. Without a
                    // debugger, the same component fails.
                    if (!match)
                        return Filter.IsMatch(cmpCmp.Component.ID.LocalId.ToString());
                    else
                        return true;
                }
                else
                {
                    return match;
                }
            }
            else if (componentListItem is ComponentListComponentPlaceholderVM cmpCmpPlh)
            {
                return false;
            }
            else if (componentListItem is ComponentListReferenceVM cmpRef)
            {
                var match = Filter.IsMatch(cmpRef.Name) || Filter.IsMatch(cmpRef.Description);

                if (System.Diagnostics.Debugger.IsAttached)
                {
                    if (!match)
                        return Filter.IsMatch(cmpRef.Reference.ReferenceLocalId.ToString());
                    else
                        return true;
                }
                else
                {
                    return match;
                }
            }
            else if (componentListItem is ComponentListReferencePlaceholderVM cmpRefPlh)
            {
                return false;
            }
            else if (componentListItem is ComponentListSlotVM slot)
            {
                return false;
            }
            else if (componentListItem is ComponentListParameterVM cmpPrm)
            {
                var match = Filter.IsMatch(cmpPrm.Name) || Filter.IsMatch(cmpPrm.Description);

                if (System.Diagnostics.Debugger.IsAttached)
                {
                    if (!match)
                        return Filter.IsMatch(cmpPrm.Parameter.ID.ToString());
                    else
                        return true;
                }
                else
                {
                    return match;
                }
            }
            else if (componentListItem is ComponentListCalculationVM cmpCalc)
            {
                // Calculations are never tested against a description, only against their name
                // and, under a debugger, their ID.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    if (!Filter.IsMatch(cmpCalc.Name))
                        return Filter.IsMatch(cmpCalc.Calculation.ID.ToString());
                    else
                        return true;
                }
                else
                {
                    return Filter.IsMatch(cmpCalc.Name);
                }
            }
            else if (componentListItem is ComponentListAssetVM cmpAsset)
            {
                return false;
            }

            // Reached only by list item types not handled above. A new item type needs its own
            // branch here, or filtering throws.
            throw new NotSupportedException("This item type is not supported");
        }
    }
}
