/*
 * Base for value-field tree items that add their selected items to a caller-supplied list.
 */
using SIMULTAN.UI.Controls;
using System.Collections.Generic;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    public abstract class BaseValueFieldListVM : BaseTreeViewItemVM
    {
        public abstract void GetSelectedItems(List<BaseValueFieldListVM> resultList);
    }
}
