using ParameterStructure.Component;

namespace ParameterStructure.Users
{
    /// <summary>
    /// Names for roles (<see cref="ComponentManagerType"/>) with a special meaning for users
    /// </summary>
    public static class UserRole
    {
        /// <summary>
        /// The role leading the project. Its users may change every resource, whoever has writing access to it.
        /// </summary>
        public const ComponentManagerType Lead = ComponentManagerType.Admin;
    }
}
