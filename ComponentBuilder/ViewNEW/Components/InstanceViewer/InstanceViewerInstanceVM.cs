using ParameterStructure.Geometry;
using SIMULTAN.UI.Controls;
using System.Collections.Generic;
using System.ComponentModel;

namespace ComponentBuilder.ViewNEW.Components.InstanceViewer
{
    /// <summary>
    /// An instance (a <see cref="GeometricRelationship"/>) of a component in the <see cref="InstanceViewerWidgetVM"/>
    /// </summary>
    public class InstanceViewerInstanceVM : BaseTreeViewItemVM
    {
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(GeometricRelationship.Name), new List<string> { nameof(Name) } },
            { nameof(GeometricRelationship.State), new List<string> { nameof(State) } },
        };

        private GeometricRelationship relation;

        /// <summary>
        /// The name of the instance
        /// </summary>
        public string Name => this.relation.Name;

        /// <summary>
        /// The state of the instance
        /// </summary>
        public GeometryRelationState State => this.relation.State;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="relation">The represented instance</param>
        public InstanceViewerInstanceVM(GeometricRelationship relation)
        {
            this.relation = relation;
            this.relation.PropertyChanged += Relation_PropertyChanged;
        }

        private void Relation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != null && propertyTranslation.TryGetValue(e.PropertyName, out var names))
                names.ForEach(x => NotifyPropertyChanged(x));
        }
    }
}
