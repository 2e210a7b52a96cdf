using ParameterStructure.Component;
using ParameterStructure.Instances;
using SIMULTAN.UI.Filters;
using System.Linq;
using SimComponent = ParameterStructure.Component.Component;

namespace GeometryViewer.View.PropertyEditor.Editors
{
    /// <summary>
    /// Lets only components of one instance type pass
    /// </summary>
    public class InstanceTypeFilter : BaseFilter<SimComponent>
    {
        private SimInstanceType instanceType;

        /// <summary>
        /// Creates a new filter
        /// </summary>
        /// <param name="instanceType">The instance type a component has to have</param>
        public InstanceTypeFilter(SimInstanceType instanceType)
        {
            this.instanceType = instanceType;
        }

        /// <inheritdoc />
        protected override bool IsMatchInternal(SimComponent item)
        {
            return item != null && item.InstanceType == this.instanceType;
        }
    }

    /// <summary>
    /// Lets only components pass that are not associated with a geometry yet. The current component of the
    /// selection passes as well
    /// </summary>
    public class ComponentNotAssociatedFilter : BaseFilter<SimComponent>
    {
        private SimComponent currentComponent;

        /// <summary>
        /// Creates a new filter
        /// </summary>
        /// <param name="currentComponent">The component currently associated with the selection, or null</param>
        public ComponentNotAssociatedFilter(SimComponent currentComponent)
        {
            this.currentComponent = currentComponent;
        }

        /// <inheritdoc />
        protected override bool IsMatchInternal(SimComponent item)
        {
            if (item == null)
                return false;
            if (item == this.currentComponent)
                return true;
            return !item.GeometryInstances.Any(x => x.State.IsRealized);
        }
    }

    /// <summary>
    /// Lets only components pass on which the role of the current user has the given access
    /// </summary>
    public class HasAccessFilter : BaseFilter<SimComponent>
    {
        private ComponentAccessType access;

        /// <summary>
        /// Creates a new filter
        /// </summary>
        /// <param name="access">The access the role needs</param>
        public HasAccessFilter(ComponentAccessType access)
        {
            this.access = access;
        }

        /// <inheritdoc />
        protected override bool IsMatchInternal(SimComponent item)
        {
            return item != null && item.Factory != null && item.HasAccess(item.Factory.CalculatorRole, this.access);
        }
    }
}
