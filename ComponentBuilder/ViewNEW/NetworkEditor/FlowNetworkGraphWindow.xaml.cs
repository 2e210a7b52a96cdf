/*
 * Keeps a canvas in step with one flow network. The Network setter subscribes to the network's
 * property and collection events, and those events and most mouse actions end in Redraw, which
 * discards every shape and rebuilds it from the model. Each shape carries its model element in
 * Tag, which is how clicks and drops find the element under the pointer. The canvas handlers act
 * according to State, set by the mode buttons. Selection, the pending edge start and the dragged
 * node are window state that feeds the stroke colours, and they are reset when the network changes
 * or their element leaves it. Closing the window unsubscribes and removes the window from
 * NetworkListVM.OpenEditors.
 */
using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.NetworkEditor.GraphUIE_FlNet;
using ComponentBuilder.ViewNEW.NetworkList;
using ParameterStructure.Component;
using ParameterStructure.FlowNetworks;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Component = ParameterStructure.Component.Component;

namespace ComponentBuilder.ViewNEW.NetworkEditor
{
    /// <summary>
    /// Editor window for one flow network: draws its nodes, contained networks and edges on a canvas at their
    /// positions and lets the user add, connect, move and remove them; a component dragged from the component list onto a
    /// node or edge becomes the element's content. The editor of a network is registered in
    /// <see cref="NetworkListVM.OpenEditors"/> by its opener and leaves it again when the window closes.
    /// </summary>
    public partial class FlowNetworkGraphWindow : Window
    {
        /// <summary>
        /// Shape sizes in canvas units; Place uses half of each to center a shape on its element's
        /// position.
        /// </summary>
        private const double NodeSize = 20.0;
        private const double NetworkWidth = 36.0;
        private const double NetworkHeight = 24.0;

        private FlowNetwork network;
        private ComponentListVM componentListVM;
        private IServicesProvider servicesProvider;

        /// <summary>
        /// The element shown in the selection panel and drawn with the Picked highlight.
        /// </summary>
        private FlNetElement selectedElement;
        /// <summary>
        /// The first node clicked in ADD_EDGE mode, waiting for the second; drawn with the
        /// Manipulated highlight.
        /// </summary>
        private FlNetNode edgeStart;
        /// <summary>
        /// Set only between a left press on a node in NEUTRAL mode and the release of the button.
        /// </summary>
        private FlNetNode draggedNode;
        /// <summary>
        /// Pointer position minus node center at the press, so the node keeps its place under the
        /// pointer instead of jumping. Example: node at (100,100) pressed at (104,97) gives (4,-3);
        /// moving the pointer to (150,120) puts the node at (146,123).
        /// </summary>
        private Point dragOffset;

        /// <summary>
        /// The elements whose property changes are followed while they are drawn
        /// </summary>
        private List<FlNetElement> observedElements = new List<FlNetElement>();

        /// <summary>
        /// The network shown in the editor
        /// </summary>
        public FlowNetwork Network
        {
            get { return this.network; }
            set
            {
                // Unhook also drops the subscriptions to the old network's drawn elements, so none
                // of them redraws this window afterwards.
                if (this.network != null)
                    this.Unhook(this.network);

                this.network = value;
                // The selection and the pending edge start belong to the old network and must not
                // leak into the new one.
                this.selectedElement = null;
                this.edgeStart = null;

                if (this.network != null)
                    this.Hook(this.network);

                this.UpdateTitle();
                this.Redraw();
            }
        }

        /// <summary>
        /// The factory that holds the network
        /// </summary>
        public ComponentFactory CompManager { get; set; }

        /// <summary>
        /// The current editing mode
        /// </summary>
        public ManagementState State { get; private set; } = ManagementState.NEUTRAL;

        /// <summary>
        /// Creates a new editor window. Set <see cref="Network"/> to show a network.
        /// </summary>
        /// <param name="componentListVM">The component list of the main window</param>
        /// <param name="networkListVM">The network list of the main window</param>
        /// <param name="servicesProvider">The services of the application</param>
        public FlowNetworkGraphWindow(ComponentListVM componentListVM, NetworkListVM networkListVM, IServicesProvider servicesProvider)
        {
            this.componentListVM = componentListVM;
            this.servicesProvider = servicesProvider;
            // With no provider, or no registered main window, the editor has no owner.
            this.Owner = servicesProvider?.GetService<Window>();
            InitializeComponent();
        }

        #region Model events

        private void Hook(FlowNetwork nw)
        {
            nw.PropertyChanged += this.Network_PropertyChanged;
            nw.ContainedNodes.CollectionChanged += this.Contained_CollectionChanged;
            nw.ContainedEdges.CollectionChanged += this.Contained_CollectionChanged;
            nw.ContainedFlowNetworks.CollectionChanged += this.Contained_CollectionChanged;
        }

        private void Unhook(FlowNetwork nw)
        {
            nw.PropertyChanged -= this.Network_PropertyChanged;
            nw.ContainedNodes.CollectionChanged -= this.Contained_CollectionChanged;
            nw.ContainedEdges.CollectionChanged -= this.Contained_CollectionChanged;
            nw.ContainedFlowNetworks.CollectionChanged -= this.Contained_CollectionChanged;

            // Observe subscribes each drawn element, so these subscriptions have to be released
            // together with the network's own.
            foreach (var element in this.observedElements)
                element.PropertyChanged -= this.Element_PropertyChanged;
            this.observedElements.Clear();
        }

        private void Network_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FlowNetwork.Name))
                this.UpdateTitle();
            this.Redraw();
        }

        private void Contained_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An element whose Parent is no longer this network has been removed, so it must not
            // stay selected or serve as the start of a new edge.
            if (this.selectedElement != null && this.selectedElement.Parent != this.network)
                this.Select(null);
            if (this.edgeStart != null && this.edgeStart.Parent != this.network)
                this.edgeStart = null;
            this.Redraw();
        }

        private void Element_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Redraw();
        }

        #endregion

        #region Drawing

        private void UpdateTitle()
        {
            this.Title = this.network == null ? "Network Editor" : string.Format("Network Editor - {0}", this.network.Name);
        }

        /// <summary>
        /// Draws the network again: edges first, then contained networks and nodes above them
        /// </summary>
        private void Redraw()
        {
            // Returns without drawing while the canvas field is not yet set, as before
            // InitializeComponent has run.
            if (this.PART_Canvas == null)
                return;

            this.PART_Canvas.Children.Clear();
            // Unsubscribing before the rebuild keeps each element subscribed once; without it
            // every redraw would add another handler and one change would redraw many times.
            foreach (var element in this.observedElements)
                element.PropertyChanged -= this.Element_PropertyChanged;
            this.observedElements.Clear();

            if (this.network == null)
                return;

            // Canvas children added later are drawn above earlier ones, so edges go first and
            // nodes end up on top, where they also get the clicks.
            foreach (var edge in this.network.ContainedEdges.Values)
            {
                // An edge lacking either end has no line to draw and is skipped.
                if (edge.Start == null || edge.End == null)
                    continue;

                var line = new Line
                {
                    X1 = edge.Start.PositionX,
                    Y1 = edge.Start.PositionY,
                    X2 = edge.End.PositionX,
                    Y2 = edge.End.PositionY,
                    Stroke = Brush(this.HighlightOf(edge)),
                    StrokeThickness = edge == this.selectedElement ? 4.0 : 2.0,
                    Tag = edge,
                    ToolTip = edge.Name,
                };
                this.PART_Canvas.Children.Add(line);
                this.Observe(edge);
            }

            foreach (var subNetwork in this.network.ContainedFlowNetworks.Values)
            {
                var rectangle = new Rectangle
                {
                    Width = NetworkWidth,
                    Height = NetworkHeight,
                    Fill = Brushes.LightSteelBlue,
                    Stroke = Brush(this.HighlightOf(subNetwork)),
                    StrokeThickness = 2.0,
                    Tag = subNetwork,
                    ToolTip = subNetwork.Name,
                };
                this.Place(rectangle, subNetwork, NetworkWidth, NetworkHeight);
                this.Observe(subNetwork);
            }

            foreach (var node in this.network.ContainedNodes.Values)
            {
                // Sources are filled green, sinks red, all other nodes light grey.
                NodePosInFlow role = this.RoleOf(node);
                var ellipse = new Ellipse
                {
                    Width = NodeSize,
                    Height = NodeSize,
                    Fill = role == NodePosInFlow.SOURCE ? Brushes.LightGreen : (role == NodePosInFlow.SINK ? Brushes.LightCoral : Brushes.WhiteSmoke),
                    Stroke = Brush(this.HighlightOf(node)),
                    StrokeThickness = 2.0,
                    Tag = node,
                    ToolTip = node.Name,
                };
                this.Place(ellipse, node, NodeSize, NodeSize);
                this.Observe(node);
            }

            this.PART_Status.Text = string.Format("{0} nodes, {1} networks, {2} edges", this.network.ContainedNodes.Count,
                this.network.ContainedFlowNetworks.Count, this.network.ContainedEdges.Count);
        }

        /// <summary>
        /// Puts a node shape centered on the node's position and its name below it
        /// </summary>
        private void Place(Shape shape, FlNetNode node, double width, double height)
        {
            // Example: a node at (100,50) with size 20 gets its shape at left 90, top 40 and its
            // label at left 90, top 50 + 10 + 2 = 62.
            Canvas.SetLeft(shape, node.PositionX - width / 2.0);
            Canvas.SetTop(shape, node.PositionY - height / 2.0);
            this.PART_Canvas.Children.Add(shape);

            // The label ignores hits, so a click or drop on it reaches the shape or canvas below
            // rather than a text block without a model element in Tag.
            var label = new TextBlock { Text = node.Name, IsHitTestVisible = false };
            Canvas.SetLeft(label, node.PositionX - width / 2.0);
            Canvas.SetTop(label, node.PositionY + height / 2.0 + 2.0);
            this.PART_Canvas.Children.Add(label);
        }

        private void Observe(FlNetElement element)
        {
            element.PropertyChanged += this.Element_PropertyChanged;
            this.observedElements.Add(element);
        }

        private NodePosInFlow RoleOf(FlNetNode node)
        {
            // Compared by local id; if one node is both start and end node, SOURCE wins because it
            // is checked first.
            if (node.ID.LocalId == this.network.NodeStart_ID)
                return NodePosInFlow.SOURCE;
            if (node.ID.LocalId == this.network.NodeEnd_ID)
                return NodePosInFlow.SINK;
            return NodePosInFlow.INTERIOR;
        }

        private ElementVisHighlight HighlightOf(FlNetElement element)
        {
            // Flags combine: a node that is selected and also the edge start gets Full, Picked and
            // Manipulated.
            var highlight = ElementVisHighlight.Full;
            if (element == this.selectedElement)
                highlight |= ElementVisHighlight.Picked;
            if (element == this.edgeStart || element == this.draggedNode)
                highlight |= ElementVisHighlight.Manipulated;
            return highlight;
        }

        private static Brush Brush(ElementVisHighlight highlight)
        {
            // Manipulated is tested first, so in the example above the node is drawn orange, not
            // blue.
            if (highlight.HasFlag(ElementVisHighlight.Manipulated))
                return Brushes.Orange;
            if (highlight.HasFlag(ElementVisHighlight.Picked))
                return Brushes.RoyalBlue;
            return Brushes.DimGray;
        }

        #endregion

        #region Interaction

        private void Mode_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement button && button.Tag is string mode)
            {
                // The button's Tag must hold the name of a ManagementState member; Enum.Parse
                // throws on any other text.
                this.State = (ManagementState)Enum.Parse(typeof(ManagementState), mode);
                // A half-made edge is dropped on a mode change so its start node is not reused
                // later.
                this.edgeStart = null;
                this.Redraw();
            }
        }

        private void Select(FlNetElement element)
        {
            this.selectedElement = element;
            this.PART_SelectionPanel.DataContext = element;
            this.PART_SelectionPanel.IsEnabled = element != null;
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.network == null)
                return;

            Point position = e.GetPosition(this.PART_Canvas);
            // Shapes from Redraw carry their model element in Tag; a click on any other source
            // gives null unless that source's Tag holds an element.
            FlNetElement hit = (e.OriginalSource as FrameworkElement)?.Tag as FlNetElement;

            try
            {
                switch (this.State)
                {
                    case ManagementState.NEUTRAL:
                        this.Select(hit);
                        // A click on empty canvas clears the selection; a press on a node starts a
                        // drag as well.
                        if (hit is FlNetNode node)
                        {
                            this.draggedNode = node;
                            this.dragOffset = new Point(position.X - node.PositionX, position.Y - node.PositionY);
                            // Capturing the mouse keeps move and release events coming to the
                            // canvas even when the pointer leaves it during the drag.
                            this.PART_Canvas.CaptureMouse();
                        }
                        break;
                    case ManagementState.ADD_NODE:
                        this.Select(this.network.AddNode(position.X, position.Y));
                        break;
                    case ManagementState.ADD_NETWORK:
                        this.Select(this.network.AddFlowNetwork(position.X, position.Y));
                        break;
                    case ManagementState.ADD_EDGE:
                        // First node click stores the start, a click on a different node creates
                        // the edge, a repeated click on the start changes nothing, and a click off
                        // any node cancels.
                        if (hit is FlNetNode target)
                        {
                            if (this.edgeStart == null)
                                this.edgeStart = target;
                            else if (this.edgeStart != target)
                            {
                                var start = this.edgeStart;
                                // The start is cleared before AddEdge, so the pending edge is gone
                                // even when AddEdge throws.
                                this.edgeStart = null;
                                this.Select(this.network.AddEdge(start, target));
                            }
                        }
                        else
                            this.edgeStart = null;
                        break;
                    case ManagementState.REMOVE:
                        if (hit != null)
                        {
                            // Cleared before removal so the selection panel does not go on showing
                            // the removed element.
                            if (hit == this.selectedElement)
                                this.Select(null);
                            this.network.RemoveElement(hit);
                        }
                        break;
                    case ManagementState.DISASSOC_COMP:
                        if (hit != null)
                            hit.Content = null;
                        break;
                    case ManagementState.DEFINE_SOURCE:
                        if (hit is FlNetNode source)
                            this.network.SetStartNode(source);
                        break;
                    case ManagementState.DEFINE_SINK:
                        if (hit is FlNetNode sink)
                            this.network.SetEndNode(sink);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors from the model operations are shown to the user; the redraw below still
                // runs, so the canvas shows the model's state after the failure.
                this.servicesProvider?.GetService<IMessageService>()?.ShowMessage(ex.Message, this.Title, MessageType.Error, this);
            }

            this.Redraw();
            e.Handled = true;
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.draggedNode != null && e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(this.PART_Canvas);
                // No Redraw here; the moved node's change event, handled by
                // Element_PropertyChanged, redraws. Positions are kept at zero or above. Example:
                // pointer at (5,8) with offset (10,3) gives (0,5).
                this.draggedNode.PositionX = Math.Max(0.0, position.X - this.dragOffset.X);
                this.draggedNode.PositionY = Math.Max(0.0, position.Y - this.dragOffset.Y);
            }
        }

        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.draggedNode != null)
            {
                this.draggedNode = null;
                // Redrawing once more removes the Manipulated highlight from the released node.
                this.PART_Canvas.ReleaseMouseCapture();
                this.Redraw();
            }
        }

        /// <summary>
        /// The node or edge under the mouse and the first component dragged from the component list (a List of
        /// components, see ComponentListWidget); (null, null) when the drop is not for this network
        /// </summary>
        private (FlNetElement target, Component component) DropTarget(DragEventArgs e)
        {
            // Only a list of components dragged within this application is accepted.
            if (this.network == null || !DragDropUtils.IsFromCurrentApplication(e.Data) || !e.Data.GetDataPresent(typeof(List<Component>)))
                return (null, null);

            var target = (e.OriginalSource as FrameworkElement)?.Tag as FlNetElement;
            // Of several dragged components only the first is used.
            var component = ((List<Component>)e.Data.GetData(typeof(List<Component>))).FirstOrDefault();
            // Only components of the project that holds the network can be placed in it
            if (target == null || component == null || !this.componentListVM.Project.IsInProject(component))
                return (null, null);
            return (target, component);
        }

        private void Canvas_DragOver(object sender, DragEventArgs e)
        {
            // DragOver and Drop use the same DropTarget test, so the cursor shows a link effect
            // exactly where a drop will take effect.
            e.Effects = this.DropTarget(e).target != null ? DragDropUtils.FindBestEffect(DragDropEffects.Link, e) : DragDropEffects.None;
            e.Handled = true;
        }

        private void Canvas_Drop(object sender, DragEventArgs e)
        {
            var (target, component) = this.DropTarget(e);
            if (target != null)
            {
                // Replaces any content the node or edge had before.
                target.Content = component;
                this.Select(target);
            }
            e.Handled = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (this.network != null)
            {
                this.Unhook(this.network);
                // The entry is removed only when it names this window, so another editor
                // registered for the same network keeps its entry.
                if (NetworkListVM.OpenEditors != null && NetworkListVM.OpenEditors.TryGetValue(this.network, out var editor) && editor == this)
                    NetworkListVM.OpenEditors.Remove(this.network);
            }
        }

        #endregion
    }
}
