using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using ComponentType = ParameterStructure.Component.Component;

namespace ParameterStructure.Geometry
{
    /// <summary>
    /// An instance of a component: its placement in geometry (a geometry element of a geometry file) or in a flow network
    /// (a node or an edge), with the values of the instance parameters that may differ per instance.
    /// </summary>
    public class GeometricRelationship : PropertyChangedBase
    {
        private static long nextId = 0;

        /// <summary>
        /// The id of the instance
        /// </summary>
        public long ID { get; }

        private string name;
        /// <summary>
        /// The name of the instance
        /// </summary>
        [ExcelMappingProperty("GEO_PROP_NAME")]
        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }

        private GeometryRelationState state;
        /// <summary>
        /// The kind of placement and whether it is realized
        /// </summary>
        [ExcelMappingProperty("CM_PROP_COMPONENT_GEOMRELATION")]
        public GeometryRelationState State
        {
            get { return this.state; }
            set { this.SetProperty(ref this.state, value); }
        }

        private GeometricReference geomRef;
        /// <summary>
        /// The geometry element the instance is placed in (<see cref="GeometricReference.Empty"/> when none)
        /// </summary>
        public GeometricReference GeomRef
        {
            get { return this.geomRef; }
            set { this.SetProperty(ref this.geomRef, value); }
        }

        private SimObjectId instanceNWElementID = SimObjectId.Empty;
        /// <summary>
        /// The node or edge of a flow network the instance is placed at (<see cref="SimObjectId.Empty"/> when none)
        /// </summary>
        public SimObjectId InstanceNWElementID
        {
            get { return this.instanceNWElementID; }
            set { this.SetProperty(ref this.instanceNWElementID, value); }
        }

        /// <summary>
        /// Values of parameters that belong to this instance (by parameter name), e.g. the area of the face the instance
        /// is placed on
        /// </summary>
        public Dictionary<string, double> InstanceParameterValuesPersistent { get; } = new Dictionary<string, double>();

        private ComponentType component;
        /// <summary>
        /// The component this is an instance of
        /// </summary>
        public ComponentType Component
        {
            get { return this.component; }
            internal set { this.SetProperty(ref this.component, value); }
        }

        /// <summary>
        /// Creates an instance that is placed in a geometry element
        /// </summary>
        /// <param name="type">The kind of placement</param>
        /// <param name="geomRef">The geometry element</param>
        public GeometricRelationship(string name, GeometryRelationType type, GeometricReference geomRef)
        {
            this.ID = Interlocked.Increment(ref nextId);
            this.name = name;
            this.geomRef = geomRef;
            this.state = new GeometryRelationState(type, geomRef != GeometricReference.Empty);
        }

        /// <summary>
        /// Creates an instance that is placed at an element of a flow network (it is not realized in geometry)
        /// </summary>
        /// <param name="type"><see cref="GeometryRelationType.Node"/> or <see cref="GeometryRelationType.Segment"/></param>
        /// <param name="networkElement">The id of the network element</param>
        public GeometricRelationship(string name, GeometryRelationType type, SimObjectId networkElement)
        {
            this.ID = Interlocked.Increment(ref nextId);
            this.name = name;
            this.geomRef = GeometricReference.Empty;
            this.instanceNWElementID = networkElement;
            this.state = new GeometryRelationState(type, false);
        }

        /// <summary>
        /// Copies an instance (state, placement and instance values); the copy belongs to no component
        /// </summary>
        /// <param name="original">The instance to copy</param>
        public GeometricRelationship(GeometricRelationship original)
        {
            if (original == null)
                throw new ArgumentNullException(nameof(original));
            this.ID = Interlocked.Increment(ref nextId);
            this.name = original.name;
            this.state = original.state;
            this.geomRef = original.geomRef;
            this.instanceNWElementID = original.instanceNWElementID;
            foreach (var entry in original.InstanceParameterValuesPersistent)
                this.InstanceParameterValuesPersistent.Add(entry.Key, entry.Value);
        }

        /// <summary>
        /// Marks the instance as no longer placed in geometry: not realized, not connected, no geometry element. The kind
        /// of placement stays.
        /// </summary>
        public void SetToNotRealized()
        {
            this.GeomRef = GeometricReference.Empty;
            this.State = new GeometryRelationState(this.State.Type, false, GeometryConnectionState.NotConnected);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format("{0} [{1}]", this.Name, this.State);
        }
    }
}
