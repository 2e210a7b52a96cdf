using ParameterStructure.Users;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ParameterStructure.Component
{
    /// <summary>
    /// The access rights of all roles on a component: one <see cref="ComponentAccessTracker"/> per
    /// <see cref="ComponentManagerType"/>. The profile always contains every role.
    /// </summary>
    public class ComponentAccessProfile : IEnumerable<KeyValuePair<ComponentManagerType, ComponentAccessTracker>>
    {
        private readonly Dictionary<ComponentManagerType, ComponentAccessTracker> trackers =
            new Dictionary<ComponentManagerType, ComponentAccessTracker>();

        /// <summary>
        /// Raised when the rights or the access times of any role change
        /// </summary>
        public event EventHandler AccessChanged;

        /// <summary>
        /// Initializes the default profile: the administrator has all rights, every other role may read.
        /// </summary>
        public ComponentAccessProfile()
            : this(ComponentUtils.GetStandardProfile(null), ComponentManagerType.None)
        { }

        /// <summary>
        /// Copies a profile (rights and access times of every role)
        /// </summary>
        /// <param name="original">The profile to copy</param>
        public ComponentAccessProfile(ComponentAccessProfile original)
        {
            if (original == null)
                throw new ArgumentNullException(nameof(original));
            foreach (var entry in original.trackers)
                this.Set(entry.Key, new ComponentAccessTracker(entry.Value));
        }

        /// <summary>
        /// Creates a profile from the trackers of a standard profile. The rights are taken over, the access times start
        /// anew. The writer role (the role that applies the profile) is recorded as having written now.
        /// </summary>
        /// <param name="profile">Trackers per role; missing roles get no rights</param>
        /// <param name="writer">The role creating the profile, <see cref="ComponentManagerType.None"/> for nobody</param>
        public ComponentAccessProfile(IDictionary<ComponentManagerType, ComponentAccessTracker> profile, ComponentManagerType writer)
        {
            if (profile == null)
                throw new ArgumentNullException(nameof(profile));
            foreach (ComponentManagerType role in AllRoles)
            {
                var tracker = profile.TryGetValue(role, out var t) && t != null
                    ? new ComponentAccessTracker(t.AccessTypeFlags) : new ComponentAccessTracker();
                this.Set(role, tracker);
            }
            if (writer != ComponentManagerType.None)
                this[writer].LastAccess_Write = DateTime.Now;
        }

        /// <summary>
        /// All roles that a profile holds
        /// </summary>
        public static IEnumerable<ComponentManagerType> AllRoles
        {
            get { return Enum.GetValues(typeof(ComponentManagerType)).Cast<ComponentManagerType>().Distinct(); }
        }

        /// <summary>
        /// The tracker of a role
        /// </summary>
        public ComponentAccessTracker this[ComponentManagerType role]
        {
            get
            {
                if (!this.trackers.TryGetValue(role, out var tracker))
                {
                    tracker = new ComponentAccessTracker();
                    this.Set(role, tracker);
                }
                return tracker;
            }
        }

        /// <summary>
        /// The tracker of the role of a user
        /// </summary>
        public ComponentAccessTracker this[User user]
        {
            get
            {
                if (user == null)
                    throw new ArgumentNullException(nameof(user));
                return this[user.Role];
            }
        }

        /// <summary>
        /// The order of the last accesses: a write after the last release or supervision, or a supervision after the
        /// last release, is reported. Only accesses that happened count.
        /// </summary>
        public ComponentValidity ProfileState
        {
            get
            {
                var lastWrite = this.trackers.Values.Max(x => x.LastAccess_Write);
                var lastSupervise = this.trackers.Values.Max(x => x.LastAccess_Supervize);
                var lastRelease = this.trackers.Values.Max(x => x.LastAccess_Release);

                if (lastRelease != DateTime.MinValue && lastWrite > lastRelease)
                    return ComponentValidity.WriteAfterRelease;
                if (lastSupervise != DateTime.MinValue && lastWrite > lastSupervise)
                    return ComponentValidity.WriteAfterSupervise;
                if (lastRelease != DateTime.MinValue && lastSupervise > lastRelease)
                    return ComponentValidity.SuperviseAfterRelease;
                return ComponentValidity.Valid;
            }
        }

        /// <summary>
        /// Records a write access of a role at the current time
        /// </summary>
        /// <param name="role">The writing role</param>
        public void RecordWriteAccess(ComponentManagerType role)
        {
            if (role != ComponentManagerType.None)
                this[role].LastAccess_Write = DateTime.Now;
        }

        /// <inheritdoc/>
        public IEnumerator<KeyValuePair<ComponentManagerType, ComponentAccessTracker>> GetEnumerator()
        {
            return this.trackers.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private void Set(ComponentManagerType role, ComponentAccessTracker tracker)
        {
            if (this.trackers.TryGetValue(role, out var old))
                old.PropertyChanged -= this.Tracker_PropertyChanged;
            this.trackers[role] = tracker;
            tracker.PropertyChanged += this.Tracker_PropertyChanged;
        }

        private void Tracker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.AccessChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
