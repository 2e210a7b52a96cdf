using System;
using System.Collections.Generic;

namespace ParameterStructure.Component
{
    /// <summary>
    /// Helpers for slots and access profiles of components
    /// </summary>
    public static class ComponentUtils
    {
        /// <summary>
        /// Separates the base of a slot from its extension: "Wall_02" has the base "Wall" and the extension "2"
        /// </summary>
        public const string SLOT_EXTENSION_SEPARATOR = "_0";

        /// <summary>
        /// The slot of components that were not placed anywhere yet
        /// </summary>
        public const string SLOT_UNDEFINED = "Undefined Slot";

        /// <summary>
        /// Splits a full slot into its base and its extension at the first <see cref="SLOT_EXTENSION_SEPARATOR"/>.
        /// "Wall_02" gives ("Wall", "2", true), "Wall" gives ("Wall", "", false), null gives ("", "", false).
        /// </summary>
        /// <param name="slot">The full slot</param>
        /// <returns>The base, the extension and whether the slot has an extension</returns>
        public static (string, string, bool) SplitExtensionSlot(string slot)
        {
            if (string.IsNullOrEmpty(slot))
                return (string.Empty, string.Empty, false);

            int index = slot.IndexOf(SLOT_EXTENSION_SEPARATOR, StringComparison.Ordinal);
            if (index < 0)
                return (slot, string.Empty, false);

            return (slot.Substring(0, index), slot.Substring(index + SLOT_EXTENSION_SEPARATOR.Length), true);
        }

        /// <summary>
        /// Joins a slot base and an extension. An empty extension gives the base alone.
        /// </summary>
        /// <param name="slotBase">The base of the slot</param>
        public static string CombineSlot(string slotBase, string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return slotBase ?? string.Empty;
            return (slotBase ?? string.Empty) + SLOT_EXTENSION_SEPARATOR + extension;
        }

        /// <summary>
        /// Returns the standard access rights for components in a slot: the administrator may read, write, supervise
        /// and release, every other role (except <see cref="ComponentManagerType.None"/>) may read. The trackers are new
        /// objects, so callers may change them.
        /// </summary>
        /// <param name="slot">The slot (base or full slot) of the component</param>
        /// <returns>Trackers for every role</returns>
        public static Dictionary<ComponentManagerType, ComponentAccessTracker> GetStandardProfile(string slot)
        {
            var profile = new Dictionary<ComponentManagerType, ComponentAccessTracker>();
            foreach (var role in ComponentAccessProfile.AllRoles)
            {
                ComponentAccessType access;
                if (role == ComponentManagerType.Admin)
                    access = ComponentAccessType.All;
                else if (role == ComponentManagerType.None)
                    access = ComponentAccessType.None;
                else
                    access = ComponentAccessType.Read;
                profile.Add(role, new ComponentAccessTracker(access));
            }
            return profile;
        }
    }
}
