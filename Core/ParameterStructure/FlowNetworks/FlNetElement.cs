using ParameterStructure.Geometry;
using ParameterStructure.Component;
using SIMULTAN.Util;
using System;
using System.Linq;
using System.Threading;

namespace ParameterStructure.FlowNetworks
{
    /// <summary>
    /// Handler for the element events of a <see cref="FlowNetwork"/>.
    /// </summary>
    /// <param name="sender">The network that raised the event</param>
    /// <param name="element">The element that was added or deleted</param>
    public delegate void NetworkElementEventHandler(object sender, FlNetElement element);

    /// <summary>
    /// Base class of all parts of a flow network: nodes, edges and the networks themselves.
    /// Each element can hold one component as its content; the component describes what the element is
    /// (a pipe, a valve, a room, ...), the element describes where it sits in the network.
    /// </summary>
    public abstract class FlNetElement : PropertyChangedBase
    {
        #region Ids

        private static long lastLocalId = 0;

        /// <summary>
        /// Returns a new local id that is unique among all network elements of this process.
        /// </summary>
        public static long NextLocalId()
        {
            return Interlocked.Increment(ref lastLocalId);
        }

        /// <summary>
        /// Makes sure that ids handed out by <see cref="NextLocalId"/> are larger than the given id.
        /// Every new element calls this for its id, so ids read by loaders are reserved as well.
        /// </summary>
        /// <param name="usedLocalId">An id that is in use</param>
        private static void ReserveLocalId(long usedLocalId)
        {
            long current = Interlocked.Read(ref lastLocalId);
            while (usedLocalId > current)
            {
                long seen = Interlocked.CompareExchange(ref lastLocalId, usedLocalId, current);
                if (seen == current)
                    break;
                current = seen;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The id of the element. Geometric relationships of components point to network elements by this id.
        /// </summary>
        public SimObjectId ID { get; }

        /// <summary>
        /// The name of the element
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }
        private string name;

        /// <summary>
        /// A free text description
        /// </summary>
        public string Description
        {
            get { return this.description; }
            set { this.SetProperty(ref this.description, value); }
        }
        private string description;

        /// <summary>
        /// The component placed at this element, or null when the element is empty. The content gets a geometric
        /// relationship pointing at this element (its instance here); a replaced content loses it.
        /// </summary>
        public Component.Component Content
        {
            get { return this.content; }
            set
            {
                var previous = this.content;
                if (this.SetProperty(ref this.content, value))
                {
                    if (previous != null)
                        foreach (var instance in previous.GeometryInstances.Where(x => x.InstanceNWElementID == this.ID).ToList())
                            previous.GeometryInstances.Remove(instance);
                    if (value != null && this.GetUpdatedInstance() == null)
                        value.GeometryInstances.Add(new GeometricRelationship(this.Name, this.InstanceRelationType, this.ID));
                    foreach (var component in new[] { previous, value }.Where(x => x != null))
                        component.IsBoundInNW = component.GeometryInstances.Any(x => x.InstanceNWElementID != SimObjectId.Empty);
                    this.UpdateValidity();
                }
            }
        }
        private Component.Component content;

        /// <summary>
        /// The network that contains this element, or null for a top-level network.
        /// </summary>
        public FlNetElement Parent
        {
            get { return this.parent; }
            internal set { this.SetProperty(ref this.parent, value); }
        }
        private FlNetElement parent;

        /// <summary>
        /// True when the element is complete: it holds a content and, for edges, is connected at both ends.
        /// </summary>
        public bool IsValid
        {
            get { return this.isValid; }
            protected set { this.SetProperty(ref this.isValid, value); }
        }
        private bool isValid;

        /// <summary>
        /// The kind of geometric relationship that places a component at this kind of element
        /// </summary>
        protected abstract GeometryRelationType InstanceRelationType { get; }

        #endregion

        #region Init

        /// <summary>
        /// Creates a new element
        /// </summary>
        /// <param name="globalId">The global id of the project the element belongs to</param>
        /// <param name="localId">The local id. Use <see cref="NextLocalId"/> for new elements</param>
        protected FlNetElement(Guid globalId, long localId, string name, string description)
        {
            ReserveLocalId(localId);
            this.ID = new SimObjectId(globalId, localId);
            this.name = name ?? string.Empty;
            this.description = description ?? string.Empty;
        }

        #endregion

        #region Instances

        /// <summary>
        /// Returns the geometric relationship of the content that places the content at this element,
        /// or null when there is no content or the content has no such relationship.
        /// </summary>
        /// <param name="updateState">When True, a relationship whose type does not match the kind of this element
        /// (node or segment) gets the matching type; its realized state is kept</param>
        /// <returns>The geometric relationship, or null</returns>
        public GeometricRelationship GetUpdatedInstance(bool updateState = true)
        {
            if (this.Content == null)
                return null;

            var instance = this.Content.GeometryInstances.FirstOrDefault(x => x.InstanceNWElementID == this.ID);
            if (instance != null && updateState && instance.State.Type != this.InstanceRelationType)
                instance.State = new GeometryRelationState(this.InstanceRelationType, instance.State.IsRealized);

            return instance;
        }

        /// <summary>
        /// True when the geometric relationship placing the content at this element is realized in a geometry.
        /// </summary>
        public bool GetBoundInstanceRealizedStatus()
        {
            var instance = this.GetUpdatedInstance();
            return instance != null && instance.State.IsRealized;
        }

        #endregion

        #region Validity

        internal virtual void UpdateValidity()
        {
            this.IsValid = this.Content != null;
        }

        #endregion

        /// <inheritdoc />
        public override string ToString()
        {
            return this.Name;
        }
    }
}
