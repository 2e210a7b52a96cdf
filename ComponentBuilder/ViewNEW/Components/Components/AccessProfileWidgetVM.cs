using ParameterStructure.Component;
using SIMULTAN.UI.Services;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Components.Components
{
    /// <summary>
    /// Shows and edits the access profile of a component: one row per role with its access rights
    /// </summary>
    public class AccessProfileWidgetVM
    {
        /// <summary>
        /// The rows of the profile, one per role (without <see cref="ComponentManagerType.None"/>)
        /// </summary>
        public List<AccessProfileEntryVM> Entries { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="profile">The access profile of the component</param>
        /// <param name="currentRole">The role of the current user</param>
        /// <param name="servicesProvider">The service provider</param>
        public AccessProfileWidgetVM(ComponentAccessProfile profile, ComponentManagerType currentRole, IServicesProvider servicesProvider)
        {
            this.Entries = ComponentAccessProfile.AllRoles.Where(x => x != ComponentManagerType.None)
                .Select(x => new AccessProfileEntryVM(x, profile[x], x == currentRole)).ToList();
        }
    }

    /// <summary>
    /// One role of an <see cref="AccessProfileWidgetVM"/>. The flags write through to the <see cref="ComponentAccessTracker"/>
    /// </summary>
    public class AccessProfileEntryVM : INotifyPropertyChanged
    {
        private ComponentAccessTracker tracker;

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        public ComponentManagerType Role { get; }

        /// <summary>
        /// True when the row belongs to the role of the current user
        /// </summary>
        public bool IsCurrentRole { get; }

        /// <summary>
        /// The role may read the component
        /// </summary>
        public bool CanRead { get => Get(ComponentAccessType.Read); set => Set(ComponentAccessType.Read, value); }
        /// <summary>
        /// The role may write the component
        /// </summary>
        public bool CanWrite { get => Get(ComponentAccessType.Write); set => Set(ComponentAccessType.Write, value); }
        /// <summary>
        /// The role may supervise the component
        /// </summary>
        public bool CanSupervise { get => Get(ComponentAccessType.Supervise); set => Set(ComponentAccessType.Supervise, value); }
        /// <summary>
        /// The role may release the component
        /// </summary>
        public bool CanRelease { get => Get(ComponentAccessType.Release); set => Set(ComponentAccessType.Release, value); }

        /// <summary>
        /// Creates a new row
        /// </summary>
        /// <param name="tracker">The tracker of the role in the profile</param>
        /// <param name="isCurrentRole">True when the row belongs to the current user</param>
        public AccessProfileEntryVM(ComponentManagerType role, ComponentAccessTracker tracker, bool isCurrentRole)
        {
            this.Role = role;
            this.tracker = tracker;
            this.IsCurrentRole = isCurrentRole;
        }

        private bool Get(ComponentAccessType access)
        {
            return tracker.AccessTypeFlags.HasFlag(access);
        }

        private void Set(ComponentAccessType access, bool value)
        {
            var flags = value ? tracker.AccessTypeFlags | access : tracker.AccessTypeFlags & ~access;
            if (flags != tracker.AccessTypeFlags)
            {
                tracker.AccessTypeFlags = flags;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }
    }
}
