/*
 * Provides the shared fixtures: two users of different roles, a factory, and helpers that create a
 * root component, hang a new component into a fresh slot of a parent, and add a parameter. All
 * helpers act as Admin and discard the boolean results of the management calls, so a failed step
 * shows up only in the calling test's own asserts.
 */
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.Users;
using ParameterType = ParameterStructure.Parameter.Parameter;
using ParameterOperations = ParameterStructure.Parameter.ParameterOperations;
using ComponentType = ParameterStructure.Component.Component;

namespace Tests.Components
{
    /// <summary>
    /// Builds small component trees for the tests
    /// </summary>
    internal static class ComponentTestData
    {
        /// <summary>
        /// Created once for the whole test class and shared by every test that uses it; the two
        /// byte arrays are empty.
        /// </summary>
        public static User Admin { get; } = new User(Guid.NewGuid(), "admin", new byte[0], new byte[0], ComponentManagerType.Admin);
        public static User Guest { get; } = new User(Guid.NewGuid(), "guest", new byte[0], new byte[0], ComponentManagerType.Guest);

        public static ComponentFactory NewFactory()
        {
            return new ComponentFactory(ComponentManagerType.Admin);
        }

        public static ComponentType Root(ComponentFactory factory, string name)
        {
            // The new component starts as a root in the factory's ComponentRecord until it is
            // placed under a parent.
            var component = factory.CreateEmptyComponent(true, true, null);
            component.Name = name;
            return component;
        }

        public static ComponentType Child(ComponentFactory factory, ComponentType parent, string slot, string name)
        {
            // The component is created as a root first; creating and filling the slot then moves
            // it under the parent, so a slot name already in use would leave it a root.
            var component = Root(factory, name);
            ComponentManagement.AddSubComponentSlot(parent, slot, ComponentManagerType.Admin);
            ComponentManagement.AddSubComponent(parent, slot, component, ComponentManagerType.Admin);
            return component;
        }

        public static ParameterType Param(ComponentType component, string name, double value)
        {
            var parameter = new ParameterType(name, "-", value, ParameterOperations.All);
            ComponentParameters.AddParameter(component, parameter, ComponentManagerType.Admin);
            return parameter;
        }
    }
}
