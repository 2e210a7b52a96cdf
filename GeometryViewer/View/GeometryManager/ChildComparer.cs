/*
 * Orders the mixed children of a model node: linked model view models come before layer view
 * models, models sort by Title, layers by OrderNumber, and any other pair counts as equal.
 */
namespace GeometryViewer.View.GeometryManager
{
    using System.Collections;

    internal class ChildComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x is GeometryModelVM && y is LayerVM)
            {
                return -1;
            }
            else if (x is LayerVM && y is GeometryModelVM)
            {
                return 1;
            }

            if (x is GeometryModelVM gx && y is GeometryModelVM gy)
            {
                return gx.Title.CompareTo(gy.Title);
            }

            if (x is LayerVM lx && y is LayerVM ly)
            {
                // The difference gives the sign the comparer needs, so OrderNumber 2 against 5
                // yields -3 and the layer numbered 2 comes first.
                return lx.OrderNumber - ly.OrderNumber;
            }

            return 0;
        }
    }
}
