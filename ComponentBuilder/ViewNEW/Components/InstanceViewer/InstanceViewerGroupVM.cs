using ParameterStructure.FlowNetworks;
using SIMULTAN.UI.Controls;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Components.InstanceViewer
{
    /// <summary>
    /// A group of the <see cref="InstanceViewerWidgetVM"/>: the instances of a component that share a kind of placement
    /// (with or without geometry, in a network or without one)
    /// </summary>
    public class InstanceViewerGroupVM : BaseTreeViewItemVM
    {
        /// <summary>
        /// The kinds of groups
        /// </summary>
        public enum GroupType
        {
            /// <summary>
            /// Instances whose geometry is not realized
            /// </summary>
            NoGeometry,
            /// <summary>
            /// Instances with realized geometry
            /// </summary>
            ValidGeometry,
            /// <summary>
            /// Instances placed on a network element that belongs to no network of the project
            /// </summary>
            NoNetwork,
            /// <summary>
            /// Instances placed in a network (see <see cref="Network"/>)
            /// </summary>
            ValidNetwork,
        }

        /// <summary>
        /// The kind of the group
        /// </summary>
        public GroupType Type { get; }

        /// <summary>
        /// The network of a <see cref="GroupType.ValidNetwork"/> group, otherwise null
        /// </summary>
        public FlowNetwork Network { get; }

        /// <summary>
        /// The instances in this group
        /// </summary>
        public ObservableCollection<InstanceViewerInstanceVM> Fields { get; } = new ObservableCollection<InstanceViewerInstanceVM>();

        /// <summary>
        /// The displayed name of the group (the description of its type, followed by the network name for network groups)
        /// </summary>
        public string GroupName
        {
            get
            {
                var typeText = (string)new InstanceViewTypeToDescriptionConverter().Convert(this.Type, typeof(string), null, CultureInfo.CurrentCulture);
                return this.Network != null ? string.Format("{0}: {1}", typeText, this.Network.Name) : typeText;
            }
        }

        /// <summary>
        /// The instances that matched the last filter (the widget's filter refreshes the tree after filtering)
        /// </summary>
        public override IEnumerable Children => this.Fields.Where(x => x.IsMatch);

        /// <inheritdoc/>
        public override IEnumerable UnfilteredChildren => this.Fields;

        /// <summary>
        /// Creates a group that belongs to no network
        /// </summary>
        public InstanceViewerGroupVM(GroupType type) : this(type, null) { }

        /// <summary>
        /// Creates a group
        /// </summary>
        /// <param name="network">The network of the group (for <see cref="GroupType.ValidNetwork"/>)</param>
        public InstanceViewerGroupVM(GroupType type, FlowNetwork network)
        {
            this.Type = type;
            this.Network = network;
        }
    }
}
