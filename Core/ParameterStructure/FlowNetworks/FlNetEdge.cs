using ParameterStructure.Geometry;
using System;

namespace ParameterStructure.FlowNetworks
{
    /// <summary>
    /// A directed edge of a flow network, leading from <see cref="Start"/> to <see cref="End"/>.
    /// </summary>
    public class FlNetEdge : FlNetElement
    {
        #region Properties

        /// <summary>
        /// The node the edge starts at (the flow leaves this node)
        /// </summary>
        public FlNetNode Start
        {
            get { return this.start; }
            internal set
            {
                if (this.start != value)
                {
                    this.start?.DetachEdge(this);
                    this.start = value;
                    this.start?.AttachEdge(this);
                    this.NotifyPropertyChanged(nameof(Start));
                    this.UpdateValidity();
                }
            }
        }
        private FlNetNode start;

        /// <summary>
        /// The node the edge ends at (the flow enters this node)
        /// </summary>
        public FlNetNode End
        {
            get { return this.end; }
            internal set
            {
                if (this.end != value)
                {
                    this.end?.DetachEdge(this);
                    this.end = value;
                    this.end?.AttachEdge(this);
                    this.NotifyPropertyChanged(nameof(End));
                    this.UpdateValidity();
                }
            }
        }
        private FlNetNode end;

        /// <inheritdoc />
        protected override GeometryRelationType InstanceRelationType => GeometryRelationType.Segment;

        #endregion

        /// <summary>
        /// Creates a new edge between two nodes
        /// </summary>
        /// <param name="globalId">The global id of the project</param>
        /// <param name="start">The start node</param>
        /// <param name="end">The end node</param>
        public FlNetEdge(Guid globalId, long localId, string name, string description, FlNetNode start, FlNetNode end)
            : base(globalId, localId, name, description)
        {
            this.Start = start;
            this.End = end;
        }

        /// <summary>
        /// Detaches the edge from both of its nodes
        /// </summary>
        internal void Disconnect()
        {
            this.start?.DetachEdge(this);
            this.end?.DetachEdge(this);
        }

        /// <inheritdoc />
        internal override void UpdateValidity()
        {
            this.IsValid = this.Content != null && this.Start != null && this.End != null;
        }
    }
}
