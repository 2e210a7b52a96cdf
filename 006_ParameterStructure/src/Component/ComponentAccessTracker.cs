using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ParameterStructure.Component
{
    /// <summary>
    /// The access rights of one role on one component, together with the times of the last write, supervise and
    /// release access of that role.
    /// </summary>
    public class ComponentAccessTracker : INotifyPropertyChanged
    {
        private ComponentAccessType accessTypeFlags;
        /// <summary>
        /// The rights of the role
        /// </summary>
        public ComponentAccessType AccessTypeFlags
        {
            get { return this.accessTypeFlags; }
            set
            {
                if (this.accessTypeFlags != value)
                {
                    this.accessTypeFlags = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        private DateTime lastAccessWrite = DateTime.MinValue;
        /// <summary>
        /// Time of the last write access of the role (<see cref="DateTime.MinValue"/> = never)
        /// </summary>
        public DateTime LastAccess_Write
        {
            get { return this.lastAccessWrite; }
            set
            {
                if (this.lastAccessWrite != value)
                {
                    this.lastAccessWrite = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        private DateTime lastAccessSupervize = DateTime.MinValue;
        /// <summary>
        /// Time of the last supervise access of the role (<see cref="DateTime.MinValue"/> = never)
        /// </summary>
        public DateTime LastAccess_Supervize
        {
            get { return this.lastAccessSupervize; }
            set
            {
                if (this.lastAccessSupervize != value)
                {
                    this.lastAccessSupervize = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        private DateTime lastAccessRelease = DateTime.MinValue;
        /// <summary>
        /// Time of the last release access of the role (<see cref="DateTime.MinValue"/> = never)
        /// </summary>
        public DateTime LastAccess_Release
        {
            get { return this.lastAccessRelease; }
            set
            {
                if (this.lastAccessRelease != value)
                {
                    this.lastAccessRelease = value;
                    this.NotifyPropertyChanged();
                }
            }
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

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
