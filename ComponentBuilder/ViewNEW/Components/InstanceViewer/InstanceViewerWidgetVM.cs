/*
 * View model of a dock widget that lists the geometry instances of one component, sorted into
 * groups by how each instance is placed. The constructor wraps each of the component's
 * GeometryInstances in an InstanceViewerInstanceVM and files it through AddItem. It then builds a
 * collection view over the groups, sorted by GroupName and filtered by ViewFilter. Filter stores a
 * filter and a highlight pattern and refreshes that view, and ViewFilter passes both to each
 * group, which decides whether it stays visible. Network groups are found by searching the network
 * record in the main window's project data.
 */
using ParameterStructure.Component;
using ParameterStructure.FlowNetworks;
using ParameterStructure.Geometry;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Text.RegularExpressions;
using ComponentBuilder.ViewNEW.MainWindowContent;
using System.Collections.ObjectModel;

namespace ComponentBuilder.ViewNEW.Components.InstanceViewer
{
    public class InstanceViewerWidgetVM : BaseDockWidgetVM
    {
        public string ComponentName { get; set; }

        public ObservableCollection<InstanceViewerGroupVM> Groups { get; set; }
        public ICollectionView GroupsView { get; private set; }
        public IFilter CurrentFilter { get; private set; }

        private Regex highlightRegex;
        public Regex HighlightRegex
        {
            get { return highlightRegex; }
            set { highlightRegex = value; NotifyPropertyChanged(nameof(HighlightRegex)); }
        }

        private ComponentBuilder.ViewNEW.MainWindowContent.MainWindowVM mainWindowVM;
        /// <summary>
        /// The component and the main window view model must be non-null. The component's name and
        /// instances are read here, and AddItem uses mainWindowVM during this constructor to look
        /// up networks.
        /// </summary>
        public InstanceViewerWidgetVM(ParameterStructure.Component.Component component, MainWindowVM mainWindowVM, IServicesProvider servicesProvider) : base("InstanceViewerWidgetVM", servicesProvider)
        {
            this.mainWindowVM = mainWindowVM;
            this.ComponentName = component.Name;
            this.Title = component.Name;

            this.Groups = new ObservableCollection<InstanceViewerGroupVM>();

            // ToList takes a snapshot, so the loop runs over a copy rather than the component's
            // own collection.
            foreach (var item in component.GeometryInstances.ToList())
                this.AddItem(item);
          
            //Create the view for filtering and sorting
            GroupsView = CollectionViewSource.GetDefaultView(Groups) as ListCollectionView;
            // Groups appear alphabetically by GroupName, not in the order AddItem created them.
            GroupsView.SortDescriptions.Add(new SortDescription("GroupName", ListSortDirection.Ascending));
            GroupsView.Filter = ViewFilter;

            Groups = new ObservableCollection<InstanceViewerGroupVM>();
        }

        /// <summary>
        /// Filters the groups and requests the UI to highlight text passed as highlightRegex
        /// </summary>
        public void Filter(IFilter filter, Regex highlightRegex)
        {
            // Both values must be stored before Refresh, because Refresh calls ViewFilter, which
            // reads them.
            this.CurrentFilter = filter;
            this.HighlightRegex = highlightRegex;
            this.GroupsView.Refresh();
        }

        private bool ViewFilter(object obj)
        {
            if (obj is InstanceViewerGroupVM item)
            {
                return item.Filter(this.CurrentFilter, this.HighlightRegex);
            }
            return false;
        }




        /// <summary>
        /// Files one relation into a group and returns the wrapper created for it. Groups are
        /// created on first use: at most one each of ValidGeometry, NoGeometry and NoNetwork, and
        /// one ValidNetwork group per network. For example, two segment relations whose IDs lie in
        /// the same network share one ValidNetwork group, while a third whose ID is in no network
        /// goes to NoNetwork.
        /// </summary>
        private InstanceViewerInstanceVM AddItem(GeometricRelationship relation)
        {
            InstanceViewerInstanceVM instance = new InstanceViewerInstanceVM(relation);

            // An empty network element ID means the relation is not tied to a network, so only its
            // realized state decides the group.
            if (relation.InstanceNWElementID == SimObjectId.Empty)
            {
                if (relation.State.IsRealized == true)
                {
                    InstanceViewerGroupVM group = Groups.FirstOrDefault(x => x.Type == InstanceViewerGroupVM.GroupType.ValidGeometry);
                    if (group == null)
                    {
                        group = new InstanceViewerGroupVM(InstanceViewerGroupVM.GroupType.ValidGeometry);
                        Groups.Add(group);
                    }

                    group.Fields.Add(instance);
                }
                else
                {
                    InstanceViewerGroupVM group = Groups.FirstOrDefault(x => x.Type == InstanceViewerGroupVM.GroupType.NoGeometry);
                    if (group == null)
                    {
                        group = new InstanceViewerGroupVM(InstanceViewerGroupVM.GroupType.NoGeometry);
                        Groups.Add(group);
                    }

                    group.Fields.Add(instance);
                }

                return instance;
            }
            else if (relation.InstanceNWElementID != SimObjectId.Empty)
            {
                FlowNetwork network = null;

                // Segments are searched among each network's nested edges, and nodes among its
                // nested nodes. The first network containing the ID is used, and any other
                // relation type gets no network.
                if (relation.State.Type == GeometryRelationType.Segment)
                {
                    var segmentNwTest = this.mainWindowVM.ProjectData.ComponentAndNetworkManager.NetworkRecord.
                        FirstOrDefault(nw => nw.GetNestedEdges().ToList().Any(node => node.ID == relation.InstanceNWElementID));

                    if (segmentNwTest != null)
                        network = segmentNwTest;

                }
                else if (relation.State.Type == GeometryRelationType.Node)
                {
                    var nodeNwTest = this.mainWindowVM.ProjectData.ComponentAndNetworkManager.NetworkRecord.
                        FirstOrDefault(nw => nw.GetNestedNodes().ToList().Any(node => node.ID == relation.InstanceNWElementID));

                    if (nodeNwTest != null)
                        network = nodeNwTest;
                }

                //For valid networks
                if (network != null)
                {
                    // The match also compares the network, so instances in different networks get
                    // separate ValidNetwork groups.
                    InstanceViewerGroupVM group = Groups.FirstOrDefault(x => x.Type == InstanceViewerGroupVM.GroupType.ValidNetwork && x.Network == network);
                    if (group == null)
                    {
                        group = new InstanceViewerGroupVM(InstanceViewerGroupVM.GroupType.ValidNetwork, network);
                        Groups.Add(group);
                    }

                    group.Fields.Add(instance);
                }

                //For no networks assigned
                if (network == null)
                {
                    // Reached when the ID is in no network, or when the relation type is neither
                    // segment nor node.
                    InstanceViewerGroupVM group = Groups.FirstOrDefault(x => x.Type == InstanceViewerGroupVM.GroupType.NoNetwork);
                    if (group == null)
                    {
                        group = new InstanceViewerGroupVM(InstanceViewerGroupVM.GroupType.NoNetwork);
                        Groups.Add(group);
                    }

                    group.Fields.Add(instance);
                }
            }
            return instance;


        }






      
        public void OnSelectionChanged()
        {
        }
    }
}
