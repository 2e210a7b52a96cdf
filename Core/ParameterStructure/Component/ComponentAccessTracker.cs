using SIMULTAN.Util;
using System;

namespace ParameterStructure.Component
{
    /// <summary>
    /// The access rights of one role on one component, together with the times of the last write, supervise and
    /// release access of that role.
    /// </summary>
    public class ComponentAccessTracker : PropertyChangedBase
    {
        private ComponentAccessType accessTypeFlags;
        /// <summary>
        /// The rights of the role
        /// </summary>
        public ComponentAccessType AccessTypeFlags
        {
            get { return this.accessTypeFlags; }
            set { this.SetProperty(ref this.accessTypeFlags, value); }
        }

        private DateTime lastAccessWrite = DateTime.MinValue;
        /// <summary>
        /// Time of the last write access of the role (<see cref="DateTime.MinValue"/> = never)
        /// </summary>
        public DateTime LastAccess_Write
        {
            get { return this.lastAccessWrite; }
            set { this.SetProperty(ref this.lastAccessWrite, value); }
        }

        private DateTime lastAccessSupervize = DateTime.MinValue;
        /// <summary>
        /// Time of the last supervise access of the role (<see cref="DateTime.MinValue"/> = never)
        /// </summary>
        public DateTime LastAccess_Supervize
        {
            get { return this.lastAccessSupervize; }
            set { this.SetProperty(ref this.lastAccessSupervize, value); }
        }

        private DateTime lastAccessRelease = DateTime.MinValue;
        /// <summary>
        /// Time of the last release access of the role (<see cref="DateTime.MinValue"/> = never)
        /// </summary>
        public DateTime LastAccess_Release
        {
            get { return this.lastAccessRelease; }
            set { this.SetProperty(ref this.lastAccessRelease, value); }
        }

        /// <summary>
        /// Initializes a tracker without any rights
        /// </summary>
        public ComponentAccessTracker() { }

        /// <summary>
        /// Initializes a tracker with the given rights
        /// </summary>
        /// <param name="accessTypeFlags">The rights</param>
        public ComponentAccessTracker(ComponentAccessType accessTypeFlags)
        {
            this.accessTypeFlags = accessTypeFlags;
        }

        /// <summary>
        /// Copies a tracker (rights and access times)
        /// </summary>
        /// <param name="original">The tracker to copy</param>
        public ComponentAccessTracker(ComponentAccessTracker original)
        {
            if (original == null)
                throw new ArgumentNullException(nameof(original));
            this.accessTypeFlags = original.accessTypeFlags;
            this.lastAccessWrite = original.lastAccessWrite;
            this.lastAccessSupervize = original.lastAccessSupervize;
            this.lastAccessRelease = original.lastAccessRelease;
        }

        /// <summary>
        /// Returns true when the role has all of the requested rights. <see cref="ComponentAccessType.None"/> is always granted.
        /// </summary>
        /// <param name="access">The requested rights</param>
        public bool HasAccess(ComponentAccessType access)
        {
            return (this.accessTypeFlags & access) == access;
        }
    }
}
