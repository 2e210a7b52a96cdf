using ParameterStructure.Component;
using SIMULTAN.Util.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ParameterStructure.FlowNetworks
{
    /// <summary>
    /// A flow network: nodes connected by directed edges. A network can contain other networks, which act as
    /// nodes of the containing network (edges may start or end at them) and hold their own nodes and edges.
    /// One node can be marked as the start (source) and one as the end (sink) of the flow.
    /// </summary>
    public class FlowNetwork : FlNetNode
    {
        #region Properties

        /// <summary>
        /// The nodes of this network (not those of contained networks), by local id
        /// </summary>
        public ObservableDictionary<long, FlNetNode> ContainedNodes { get; } = new ObservableDictionary<long, FlNetNode>();

        /// <summary>
        /// The edges of this network (not those of contained networks), by local id
        /// </summary>
        public ObservableDictionary<long, FlNetEdge> ContainedEdges { get; } = new ObservableDictionary<long, FlNetEdge>();

        /// <summary>
        /// The networks directly contained in this network, by local id
        /// </summary>
        public ObservableDictionary<long, FlowNetwork> ContainedFlowNetworks { get; } = new ObservableDictionary<long, FlowNetwork>();

        /// <summary>
        /// Local id of the start node (the source of the flow), -1 when none is set
        /// </summary>
        public long NodeStart_ID
        {
            get { return this.nodeStartId; }
            private set { this.SetProperty(ref this.nodeStartId, value); }
        }
        private long nodeStartId = -1;

        /// <summary>
        /// Local id of the end node (the sink of the flow), -1 when none is set
        /// </summary>
        public long NodeEnd_ID
        {
            get { return this.nodeEndId; }
            private set { this.SetProperty(ref this.nodeEndId, value); }
        }
        private long nodeEndId = -1;

        /// <summary>
        /// The user role that owns this network
        /// </summary>
        public ComponentManagerType Manager
        {
            get { return this.manager; }
            set { this.SetProperty(ref this.manager, value); }
        }
        private ComponentManagerType manager;

        /// <summary>
        /// Index of the geometry resource file that represents this network, -1 when the network has no geometric representation
        /// </summary>
        public int IndexOfGeometricRepFile
        {
            get { return this.indexOfGeometricRepFile; }
            set { this.SetProperty(ref this.indexOfGeometricRepFile, value); }
        }
        private int indexOfGeometricRepFile = -1;

        /// <summary>
        /// False while an operation that changes several elements at once (removing a node with its edges) is running. Property changes raised in between describe a half done change.
        /// A change back to True is announced through PropertyChanged.
        /// </summary>
        public bool IsInConsistentState => this.operationDepth == 0;
        private int operationDepth = 0;

        #endregion

        #region Events

        /// <summary>
        /// Raised after an element (node, edge or network) was added to this network
        /// </summary>
        public event NetworkElementEventHandler ElementAdded;

        /// <summary>
        /// Raised after an element (node, edge or network) was removed from this network
        /// </summary>
        public event NetworkElementEventHandler ElementDeleted;

        #endregion

        #region Init

        /// <summary>
        /// Creates a new, empty network with a new local id
        /// </summary>
        /// <param name="globalId">The global id of the project</param>
        /// <param name="manager">The owning role</param>
        public FlowNetwork(Guid globalId, string name, string description, ComponentManagerType manager)
            : this(globalId, NextLocalId(), name, description, manager, 0, 0)
        { }

        /// <summary>
        /// Creates a new, empty network
        /// </summary>
        /// <param name="globalId">The global id of the project</param>
        /// <param name="manager">The owning role</param>
        /// <param name="positionX">Horizontal position in the editor of the containing network</param>
        /// <param name="positionY">Vertical position in the editor of the containing network</param>
        public FlowNetwork(Guid globalId, long localId, string name, string description, ComponentManagerType manager,
            double positionX, double positionY)
            : base(globalId, localId, name, description, positionX, positionY)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Creates a copy of a network with new ids. Nodes, edges, contained networks, contents, start and end
        /// node are copied.
        /// </summary>
        /// <param name="original">The network to copy</param>
        public FlowNetwork(FlowNetwork original)
            : this(original.ID.GlobalId, NextLocalId(), original.Name, original.Description, original.Manager,
                  original.PositionX, original.PositionY)
        {
            this.Content = original.Content;

            var nodeMap = new Dictionary<FlNetNode, FlNetNode>();
            foreach (var node in original.ContainedNodes.Values)
            {
                var copy = new FlNetNode(this.ID.GlobalId, NextLocalId(), node.Name, node.Description, node.PositionX, node.PositionY)
                {
                    Content = node.Content
                };
                nodeMap.Add(node, copy);
                this.AddElement(copy);
            }
            foreach (var subNet in original.ContainedFlowNetworks.Values)
            {
                var copy = new FlowNetwork(subNet);
                nodeMap.Add(subNet, copy);
                this.AddElement(copy);
            }
            foreach (var edge in original.ContainedEdges.Values)
            {
                if (edge.Start == null || edge.End == null ||
                    !nodeMap.TryGetValue(edge.Start, out var start) || !nodeMap.TryGetValue(edge.End, out var end))
                    continue;
                var copy = new FlNetEdge(this.ID.GlobalId, NextLocalId(), edge.Name, edge.Description, start, end)
                {
                    Content = edge.Content
                };
                this.AddElement(copy);
            }

            if (original.NodeStart_ID >= 0 && original.TryGetNode(original.NodeStart_ID, out var oldStart))
                this.NodeStart_ID = nodeMap[oldStart].ID.LocalId;
            if (original.NodeEnd_ID >= 0 && original.TryGetNode(original.NodeEnd_ID, out var oldEnd))
                this.NodeEnd_ID = nodeMap[oldEnd].ID.LocalId;
        }

        #endregion

        #region Queries

        /// <summary>
        /// All nodes of this network and of all networks contained in it, at any depth.
        /// The contained networks themselves are not returned.
        /// </summary>
        public IEnumerable<FlNetNode> GetNestedNodes()
        {
            foreach (var node in this.ContainedNodes.Values)
                yield return node;
            foreach (var subNet in this.ContainedFlowNetworks.Values)
                foreach (var node in subNet.GetNestedNodes())
                    yield return node;
        }

        /// <summary>
        /// All edges of this network and of all networks contained in it, at any depth.
        /// </summary>
        public IEnumerable<FlNetEdge> GetNestedEdges()
        {
            foreach (var edge in this.ContainedEdges.Values)
                yield return edge;
            foreach (var subNet in this.ContainedFlowNetworks.Values)
                foreach (var edge in subNet.GetNestedEdges())
                    yield return edge;
        }

        /// <summary>
        /// Takes the content off every node, edge and network inside this network (their components are no longer placed)
        /// </summary>
        internal void ClearNestedContent()
        {
            foreach (var element in this.GetNestedNodes().Cast<FlNetElement>().Concat(this.GetNestedEdges()).Concat(this.GetNestedNetworks()))
                element.Content = null;
        }

        /// <summary>
        /// All networks contained in this network, at any depth
        /// </summary>
        public IEnumerable<FlowNetwork> GetNestedNetworks()
        {
            foreach (var subNet in this.ContainedFlowNetworks.Values)
            {
                yield return subNet;
                foreach (var nested in subNet.GetNestedNetworks())
                    yield return nested;
            }
        }

        /// <summary>
        /// Looks up a node or a directly contained network of this network by local id
        /// </summary>
        public bool TryGetNode(long localId, out FlNetNode node)
        {
            if (this.ContainedNodes.TryGetValue(localId, out node))
                return true;
            if (this.ContainedFlowNetworks.TryGetValue(localId, out var subNet))
            {
                node = subNet;
                return true;
            }
            node = null;
            return false;
        }

        /// <summary>
        /// True when the node is a node or a directly contained network of this network
        /// </summary>
        public bool Contains(FlNetNode node)
        {
            return node != null && this.TryGetNode(node.ID.LocalId, out var found) && found == node;
        }

        /// <summary>
        /// True when the edge belongs to this network
        /// </summary>
        public bool Contains(FlNetEdge edge)
        {
            return edge != null && this.ContainedEdges.TryGetValue(edge.ID.LocalId, out var found) && found == edge;
        }

        #endregion

        #region Adding

        /// <summary>
        /// Adds a new node to this network
        /// </summary>
        /// <param name="positionX">Horizontal position in the editor</param>
        /// <param name="positionY">Vertical position in the editor</param>
        /// <param name="name">The name, null for a generated one</param>
        public FlNetNode AddNode(double positionX, double positionY, string name = null)
        {
            long id = NextLocalId();
            var node = new FlNetNode(this.ID.GlobalId, id, name ?? ("Node " + id), string.Empty, positionX, positionY);
            this.AddElement(node);
            return node;
        }

        /// <summary>
        /// Adds a new, empty network to this network. It acts as a node of this network.
        /// </summary>
        /// <param name="positionX">Horizontal position in the editor</param>
        /// <param name="positionY">Vertical position in the editor</param>
        /// <param name="name">The name, null for a generated one</param>
        public FlowNetwork AddFlowNetwork(double positionX, double positionY, string name = null)
        {
            long id = NextLocalId();
            var network = new FlowNetwork(this.ID.GlobalId, id, name ?? ("Network " + id), null, this.Manager, positionX, positionY);
            this.AddElement(network);
            return network;
        }

        /// <summary>
        /// Adds a new edge between two nodes of this network (nodes or directly contained networks)
        /// </summary>
        /// <param name="start">The start node</param>
        /// <param name="end">The end node</param>
        /// <param name="name">The name, null for a generated one</param>
        /// <exception cref="ArgumentException">When one of the nodes does not belong to this network</exception>
        public FlNetEdge AddEdge(FlNetNode start, FlNetNode end, string name = null)
        {
            if (!this.Contains(start))
                throw new ArgumentException("The start node does not belong to this network", nameof(start));
            if (!this.Contains(end))
                throw new ArgumentException("The end node does not belong to this network", nameof(end));

            long id = NextLocalId();
            var edge = new FlNetEdge(this.ID.GlobalId, id, name ?? ("Edge " + id), string.Empty, start, end);
            this.AddElement(edge);
            return edge;
        }

        /// <summary>
        /// Adds an existing element (e.g. one read from a file) to this network
        /// </summary>
        /// <param name="element">The node, edge or network to add</param>
        public void AddElement(FlNetElement element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            if (element.Parent != null)
                throw new ArgumentException("The element belongs to another network", nameof(element));

            switch (element)
            {
                case FlowNetwork network:
                    if (network == this)
                        throw new ArgumentException("A network cannot contain itself", nameof(element));
                    this.ContainedFlowNetworks.Add(network.ID.LocalId, network);
                    break;
                case FlNetNode node:
                    this.ContainedNodes.Add(node.ID.LocalId, node);
                    break;
                case FlNetEdge edge:
                    this.ContainedEdges.Add(edge.ID.LocalId, edge);
                    break;
            }
            element.Parent = this;
            this.ElementAdded?.Invoke(this, element);
        }

        #endregion

        #region Removing

        /// <summary>
        /// Removes an element from this network. Removing a node or a contained network also removes all edges
        /// connected to it; removing the start or end node clears <see cref="NodeStart_ID"/> / <see cref="NodeEnd_ID"/>.
        /// </summary>
        /// <param name="element">The element to remove</param>
        /// <returns>True when the element belonged to this network and was removed</returns>
        public bool RemoveElement(FlNetElement element)
        {
            switch (element)
            {
                case FlNetNode node:
                    return this.RemoveNode(node);
                case FlNetEdge edge:
                    return this.RemoveEdge(edge);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Removes a node (or a directly contained network) and all edges connected to it
        /// </summary>
        /// <param name="node">The node to remove</param>
        /// <returns>True when the node belonged to this network and was removed</returns>
        public bool RemoveNode(FlNetNode node)
        {
            if (!this.Contains(node))
                return false;

            this.BeginOperation();
            try
            {
                foreach (var edge in node.GetConnectedEdges().ToList())
                    this.RemoveEdge(edge);

                node.Content = null;
                if (node is FlowNetwork network)
                {
                    network.ClearNestedContent();
                    this.ContainedFlowNetworks.Remove(network.ID.LocalId);
                }
                else
                    this.ContainedNodes.Remove(node.ID.LocalId);

                if (this.NodeStart_ID == node.ID.LocalId)
                    this.NodeStart_ID = -1;
                if (this.NodeEnd_ID == node.ID.LocalId)
                    this.NodeEnd_ID = -1;

                node.Parent = null;
                this.ElementDeleted?.Invoke(this, node);
            }
            finally
            {
                this.EndOperation();
            }
            return true;
        }

        /// <summary>
        /// Removes an edge and detaches it from its nodes
        /// </summary>
        /// <param name="edge">The edge to remove</param>
        /// <returns>True when the edge belonged to this network and was removed</returns>
        public bool RemoveEdge(FlNetEdge edge)
        {
            if (!this.Contains(edge))
                return false;

            edge.Content = null;
            this.ContainedEdges.Remove(edge.ID.LocalId);
            edge.Disconnect();
            edge.Parent = null;
            this.ElementDeleted?.Invoke(this, edge);
            return true;
        }

        #endregion

        #region Start and end

        /// <summary>
        /// Marks a node of this network as the start (source) of the flow. Null clears the start node.
        /// </summary>
        public void SetStartNode(FlNetNode node)
        {
            if (node != null && !this.Contains(node))
                throw new ArgumentException("The node does not belong to this network", nameof(node));
            this.NodeStart_ID = node == null ? -1 : node.ID.LocalId;
        }

        /// <summary>
        /// Marks a node of this network as the end (sink) of the flow. Null clears the end node.
        /// </summary>
        public void SetEndNode(FlNetNode node)
        {
            if (node != null && !this.Contains(node))
                throw new ArgumentException("The node does not belong to this network", nameof(node));
            this.NodeEnd_ID = node == null ? -1 : node.ID.LocalId;
        }

        #endregion

        #region Operations

        private void BeginOperation()
        {
            this.operationDepth++;
        }

        private void EndOperation()
        {
            this.operationDepth--;
            if (this.operationDepth == 0)
                this.NotifyPropertyChanged(nameof(IsInConsistentState));
        }

        #endregion
    }
}
