// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: walking the layout tree.
using System.Collections.Generic;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Helpers over the layout tree
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// All elements below <paramref name="element"/>, depth first, parents before their children
        /// </summary>
        public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
        {
            if (element is ILayoutContainer container)
            {
                foreach (var child in container.Children)
                {
                    yield return child;
                    foreach (var descendent in child.Descendents())
                        yield return descendent;
                }
            }
        }
    }
}
