/*
 * Checks the flow network model through its public editing calls. Each test builds its own
 * network, either through the constructor helper or through a component factory that records
 * networks. It then adds nodes, edges and sub networks and checks parent links, edge lists, start
 * and end node ids, element events and where component content is placed. Removal is checked for
 * what it takes along with it: a removed node takes its edges, a removed sub network takes the
 * edge to it, and removing an element or a whole network unplaces its content.
 */
using ParameterStructure.Algorithms.ComponentFactory;
using ParameterStructure.Component;
using ParameterStructure.FlowNetworks;
using ParameterStructure.Geometry;
using Xunit;

namespace Tests.Models
{
    /// <summary>
    /// Editing flow networks: nodes and edges added and removed, networks nested in networks.
    /// </summary>
    public class FlowNetworkTests
    {
        /// <summary>
        /// Creates a network directly rather than through a factory, for the tests that need
        /// neither a network record nor component content.
        /// </summary>
        private static FlowNetwork NewNetwork()
        {
            return new FlowNetwork(System.Guid.Empty, "Net", "", ComponentManagerType.Admin);
        }

        [Fact]
        public void AddAndRemove_KeepsNodesEdgesAndEventsInStep()
        {
            var net = NewNetwork();
            // The two lists record elements in the order the events fire, so the asserts can check
            // both which elements raised events and their sequence.
            var added = new List<FlNetElement>();
            var deleted = new List<FlNetElement>();
            net.ElementAdded += (s, e) => added.Add(e);
            net.ElementDeleted += (s, e) => deleted.Add(e);

            var a = net.AddNode(0, 0);
            var b = net.AddNode(10, 0);
            var c = net.AddNode(20, 0);
            var ab = net.AddEdge(a, b);
            var bc = net.AddEdge(b, c);
            net.SetStartNode(a);
            net.SetEndNode(b);

            // Only the three nodes and two edges raise ElementAdded, in creation order; setting
            // the start and end node adds nothing to the list.
            Assert.Equal(new FlNetElement[] { a, b, c, ab, bc }, added);
            Assert.Same(net, a.Parent);
            Assert.Equal(new[] { ab }, a.Edges_Out);
            // For b, GetConnectedEdges lists the incoming edge ab before the outgoing edge bc, as
            // the expected array shows.
            Assert.Equal(new[] { ab, bc }, b.GetConnectedEdges());
            // NodeEnd_ID is a key of ContainedNodes, so the end node can be looked up through it.
            Assert.Same(b, net.ContainedNodes[net.NodeEnd_ID]);

            // removing a node removes its edges first and clears its role as end node
            bool wasConsistent = true;
            // Captures IsInConsistentState at the moment NodeEnd_ID changes inside RemoveNode; the
            // asserts below expect false at that point and true once RemoveNode has returned.
            net.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(FlowNetwork.NodeEnd_ID)) wasConsistent = net.IsInConsistentState; };
            Assert.True(net.RemoveNode(b));
            Assert.False(wasConsistent);
            Assert.True(net.IsInConsistentState);
            // Deletion order: the edges ab and bc are reported before the node b itself.
            Assert.Equal(new FlNetElement[] { ab, bc, b }, deleted);
            Assert.Empty(net.ContainedEdges);
            Assert.Empty(a.Edges_Out);
            Assert.Empty(c.GetConnectedEdges());
            Assert.Null(b.Parent);
            // -1 means no end node is set; the start node keeps a's id because only b was removed.
            Assert.Equal(-1, net.NodeEnd_ID);
            Assert.Equal(a.ID.LocalId, net.NodeStart_ID);

            // Removing a node that is no longer in the network returns false instead of throwing.
            Assert.False(net.RemoveNode(b));
        }

        [Fact]
        public void NestedNetworks_AreNodesOfTheParentAndShareTheirElements()
        {
            var net = NewNetwork();
            var a = net.AddNode(0, 0);
            // A sub network is placed at a position like a node and counts as a node of the
            // parent, so an edge can end on it.
            var sub = net.AddFlowNetwork(5, 5, "Sub");
            var s1 = sub.AddNode(0, 0);
            var s2 = sub.AddNode(1, 0);
            var inner = sub.AddEdge(s1, s2);
            var outer = net.AddEdge(a, sub);

            Assert.Same(net, sub.Parent);
            Assert.Equal(new[] { sub }, net.ContainedFlowNetworks.Values);
            // GetNestedNodes descends into sub networks: the parent's own node a comes first, then
            // s1 and s2 of sub, and sub itself is not listed.
            Assert.Equal(new FlNetNode[] { a, s1, s2 }, net.GetNestedNodes());
            // GetNestedEdges lists the parent's own edge before the edges inside sub.
            Assert.Equal(new[] { outer, inner }, net.GetNestedEdges());
            // s1 belongs to sub, not to net, so an edge from net's node a to it is refused with an
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => net.AddEdge(a, s1));

            // removing the sub network removes the edge to it
            Assert.True(net.RemoveNode(sub));
            // Removing sub as a node also drops it from ContainedFlowNetworks, deletes the edge
            // outer and takes s1 and s2 out of GetNestedNodes.
            Assert.Empty(net.ContainedFlowNetworks);
            Assert.Empty(net.ContainedEdges);
            Assert.Equal(new FlNetNode[] { a }, net.GetNestedNodes());
        }

        [Fact]
        public void Copy_DuplicatesTheStructureWithNewIds()
        {
            var factory = new ComponentFactory(ComponentManagerType.Admin);
            // A network made by the factory is recorded in its NetworkRecord, which the copy test
            // checks.
            var net = factory.CreateEmptyNetwork(ComponentManagerType.Admin);
            var a = net.AddNode(0, 0);
            var sub = net.AddFlowNetwork(1, 1);
            sub.AddNode(0, 0);
            net.AddEdge(a, sub);
            net.SetStartNode(a);

            // The copy is registered with the same factory; the asserts expect one node, one sub
            // network with its own node, and a single edge rebuilt between the copied elements,
            // with the start node carried over.
            var copy = ComponentFactoryManagement.CopyNetwork(factory, net);

            Assert.Equal(new[] { net, copy }, factory.NetworkRecord);
            Assert.NotEqual(net.ID, copy.ID);
            Assert.Single(copy.ContainedNodes);
            Assert.Single(copy.ContainedFlowNetworks);
            var edge = copy.ContainedEdges.Values.Single();
            Assert.Same(copy.ContainedNodes[copy.NodeStart_ID], edge.Start);
            Assert.Same(copy.ContainedFlowNetworks.Values.Single(), edge.End);
            Assert.Single(copy.ContainedFlowNetworks.Values.Single().ContainedNodes);
            // No node object is shared between the original and the copy, including the nodes
            // inside the sub network.
            Assert.DoesNotContain(copy.GetNestedNodes(), x => net.GetNestedNodes().Contains(x));
        }

        [Fact]
        public void Content_IsPlacedAtTheElementByAnInstance()
        {
            var factory = new ComponentFactory(ComponentManagerType.Admin);
            var net = factory.CreateEmptyNetwork(ComponentManagerType.Admin);
            var node = net.AddNode(0, 0);
            var pipe = factory.CreateEmptyComponent(false, true, null);
            var valve = factory.CreateEmptyComponent(false, true, null);

            // Setting Content creates one geometry instance on the component; it points back to
            // the node through InstanceNWElementID and has relation type Node.
            node.Content = pipe;
            var instance = Assert.Single(pipe.GeometryInstances);
            Assert.Equal(node.ID, instance.InstanceNWElementID);
            Assert.Equal(GeometryRelationType.Node, instance.State.Type);
            // GetUpdatedInstance returns that same instance object.
            Assert.Same(instance, node.GetUpdatedInstance());

            // a replaced content is no longer placed here
            node.Content = valve;
            // Replacing the content removes the old component's instance, and the new component
            // gets its own instance for this node.
            Assert.Empty(pipe.GeometryInstances);
            Assert.Equal(node.ID, Assert.Single(valve.GeometryInstances).InstanceNWElementID);
        }

        [Fact]
        public void Content_MarksTheComponentBoundWhileItIsPlaced()
        {
            var factory = new ComponentFactory(ComponentManagerType.Admin);
            var net = factory.CreateEmptyNetwork(ComponentManagerType.Admin);
            var a = net.AddNode(0, 0);
            var b = net.AddNode(1, 0);
            var pipe = factory.CreateEmptyComponent(false, true, null);

            // One component placed on two nodes stays bound until it is removed from both, so
            // IsBoundInNW follows all its placements, not only the last change.
            a.Content = pipe;
            b.Content = pipe;
            Assert.True(pipe.IsBoundInNW);
            a.Content = null;
            Assert.True(pipe.IsBoundInNW);
            b.Content = null;
            Assert.False(pipe.IsBoundInNW);
        }

        [Fact]
        public void RemovingAnElementOrTheNetwork_UnplacesItsContent()
        {
            var factory = new ComponentFactory(ComponentManagerType.Admin);
            var net = factory.CreateEmptyNetwork(ComponentManagerType.Admin);
            var a = net.AddNode(0, 0);
            var b = net.AddNode(1, 0);
            var pipe = factory.CreateEmptyComponent(false, true, null);
            var valve = factory.CreateEmptyComponent(false, true, null);
            a.Content = pipe;
            // pipe is placed twice, on node a and on the edge a-b, so removing a has to remove the
            // edge too before pipe is free.
            net.AddEdge(a, b).Content = pipe;
            b.Content = valve;

            Assert.True(net.RemoveNode(a));
            // Removing a also deleted its edge, so pipe has lost both instances and is no longer
            // bound.
            Assert.False(pipe.IsBoundInNW);
            Assert.Empty(pipe.GeometryInstances);
            // Removing the whole network unplaces the content that was still placed, valve on node
            // b.
            Assert.True(ComponentFactoryManagement.RemoveOneNetwork(factory, net));
            Assert.False(valve.IsBoundInNW);
        }
    }
}
