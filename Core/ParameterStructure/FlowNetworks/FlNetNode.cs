using ParameterStructure.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ParameterStructure.FlowNetworks
{
    /// <summary>
    /// A node of a flow network. Edges start or end at nodes; the node knows its incoming and outgoing edges.
    /// </summary>
    public class FlNetNode : FlNetElement
    {
        #region Properties

        /// <summary>
        /// The horizontal position of the node in the network editor
        /// </summary>
        public double PositionX
        {
            get { return this.positionX; }
            set { this.SetProperty(ref this.positionX, value); }
        }
        private double positionX;

        /// <summary>
        /// The vertical position of the node in the network editor
        /// </summary>
        public double PositionY
        {
            get { return this.positionY; }
            set { this.SetProperty(ref this.positionY, value); }
        }
        private double positionY;

        private ObservableCollection<FlNetEdge> edgesIn = new ObservableCollection<FlNetEdge>();

        /// <summary>
        /// The edges that start at this node
        /// </summary>
        public ReadOnlyObservableCollection<FlNetEdge> Edges_Out { get; }
        private ObservableCollection<FlNetEdge> edgesOut = new ObservableCollection<FlNetEdge>();

        /// <inheritdoc />
        protected override GeometryRelationType InstanceRelationType => GeometryRelationType.Node;

        #endregion

        #region Init

        /// <summary>
        /// Creates a new node
        /// </summary>
        /// <param name="globalId">The global id of the project</param>
        /// <param name="positionX">Horizontal position in the editor</param>
        /// <param name="positionY">Vertical position in the editor</param>
        public FlNetNode(Guid globalId, long localId, string name, string description, double positionX, double positionY)
            : base(globalId, localId, name, description)
        {
            this.positionX = positionX;
            this.positionY = positionY;
            this.Edges_Out = new ReadOnlyObservableCollection<FlNetEdge>(this.edgesOut);
        }

        #endregion

        #region Edges

        internal void AttachEdge(FlNetEdge edge)
        {
            if (edge.Start == this && !this.edgesOut.Contains(edge))
                this.edgesOut.Add(edge);
            if (edge.End == this && !this.edgesIn.Contains(edge))
                this.edgesIn.Add(edge);
        }

        internal void DetachEdge(FlNetEdge edge)
        {
            this.edgesOut.Remove(edge);
            this.edgesIn.Remove(edge);
        }

        /// <summary>
        /// All edges connected to this node, incoming first
        /// </summary>
        public IEnumerable<FlNetEdge> GetConnectedEdges()
        {
            foreach (var e in this.edgesIn)
                yield return e;
            foreach (var e in this.edgesOut)
                yield return e;
        }

        #endregion
    }
}
