/*
 * A ComponentListFilter that tests only component items. It passes no parameter filter, so
 * parameter items and all other item types fail the match. A null component filter throws
 * ArgumentNullException after the base constructor has run.
 */
using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.Components.Components;
using SIMULTAN.UI.Filters;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Components.Filter
{
    public class ComponentListComponentFilter : ComponentListFilter
    {
        public ComponentListComponentFilter(IFilter<ParameterStructure.Component.Component> componentFilter,
                                            IFilter<BaseComponentListVM> chainedFilter = null)
            : base(componentFilter, null, chainedFilter)
        {
            if (componentFilter == null)
                throw new ArgumentNullException(nameof(componentFilter));
        }
    }
}
