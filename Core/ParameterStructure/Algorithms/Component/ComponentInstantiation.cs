using ParameterStructure.Geometry;
using System.Linq;
using ComponentType = ParameterStructure.Component.Component;

namespace ParameterStructure.Algorithms.Component
{
    /// <summary>
    /// Changes of the instances (placements in geometry) of components
    /// </summary>
    public static class ComponentInstantiation
    {
        /// <summary>
        /// Marks all instances of the component and of its sub-components that are placed in the given geometry file as
        /// not realized
        /// </summary>
        /// <param name="component">The component (nothing happens for null)</param>
        /// <param name="fileId">The resource key of the geometry file</param>
        public static int DisconnectInstances(ComponentType component, int fileId)
        {
            if (component == null)
                return 0;

            int count = 0;
            foreach (var c in ComponentStructure.GetSubtree(component))
            {
                foreach (var instance in c.GeometryInstances.Where(x => x.GeomRef.FileId == fileId).ToList())
                {
                    instance.SetToNotRealized();
                    count++;
                }
            }
            return count;
        }
    }
}
