/*
 * Regex filter for the value field tree. ReadonlyValueFieldVM items match on their Name, groups
 * never match by themselves, and any other item type throws NotSupportedException.
 */
using SIMULTAN.UI.Filters;
using System;
using System.Text.RegularExpressions;

namespace ComponentBuilder.ViewNEW.ValueFields
{
  public class ValueFieldRegexFilter : BaseRegexFilter<BaseValueFieldListVM>
  {
    public ValueFieldRegexFilter(Regex filter) : base(filter)
    {
    }

    protected override bool IsMatchInternal(BaseValueFieldListVM componentListItem)
    {
      if (componentListItem is ReadonlyValueFieldVM vm)
        return this.Filter.IsMatch(vm.Name);
      else if (componentListItem is ValueFieldListGroupVM)
        return false;
      else
        throw new NotSupportedException("Unsupported type");
    }
  }
}
