/*
 * Orders Helix mesh models largest first, using the squared length of each geometry's bounding-box
 * diagonal as the size.
 */
using System.Collections;

namespace SitePlanner.Viewport
{
    public class MeshBySizeSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            if(x is HelixToolkit.Wpf.SharpDX.MeshGeometryModel3D meshX)
                if (y is HelixToolkit.Wpf.SharpDX.MeshGeometryModel3D meshY)
                {
                    // For example, diagonals (3,4,0) and (1,1,1) give 25 - 3 = 22. Since that is
                    // positive, x sorts first.
                    var comp = (meshX.Geometry.Bound.Maximum - meshX.Geometry.Bound.Minimum).LengthSquared() - (meshY.Geometry.Bound.Maximum - meshY.Geometry.Bound.Minimum).LengthSquared();

                    if (comp > 0)
                        return -1; 
                    if (comp < 0)
                        return 1; 
                    else
                        return 0;

                }

            // Any pair where either object is not a MeshGeometryModel3D compares as equal.
            return 0;
        }
    }
}
