using System;

namespace SIMULTAN.UI.Controls
{
    /// <summary>
    /// Names the contextual ribbon group that is shown while a dock widget of the marked class is active
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class ContextRibbonGroupAttribute : Attribute
    {
        /// <summary>
        /// The name of the contextual ribbon group, or null when no group is shown
        /// </summary>
        public string GroupName { get; }

        /// <summary>
        /// True when all other contextual groups are hidden while the widget is active
        /// </summary>
        public bool HideOtherGroups { get; }

        /// <summary>
        /// Shows the given contextual group and hides all others
        /// </summary>
        /// <param name="groupName">The name of the contextual ribbon group</param>
        public ContextRibbonGroupAttribute(string groupName)
        {
            this.GroupName = groupName;
            this.HideOtherGroups = true;
        }

        /// <summary>
        /// Shows no contextual group of its own
        /// </summary>
        /// <param name="hideOtherGroups">True when the contextual groups of other widgets are hidden, false when they stay visible</param>
        public ContextRibbonGroupAttribute(bool hideOtherGroups)
        {
            this.GroupName = null;
            this.HideOtherGroups = hideOtherGroups;
        }
    }
}
