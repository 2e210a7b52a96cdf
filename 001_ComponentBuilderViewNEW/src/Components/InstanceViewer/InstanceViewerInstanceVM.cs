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
            { nameof(GeometricRelationship.State), new List<string> { nameof(State), nameof(IsRealized) } },
            { nameof(GeometricRelationship.InstanceParameterValuesPersistent), new List<string> { nameof(ParameterValues) } },
        };

        /// <summary>
        /// The represented instance
        /// </summary>
        public GeometricRelationship Relation { get; }

        /// <summary>
        /// The name of the instance
        /// </summary>
        public string Name => this.Relation.Name;

        /// <summary>
        /// The state of the instance
        /// </summary>
        public GeometryRelationState State => this.Relation.State;

        /// <summary>
        /// True when the instance has a realized geometry
        /// </summary>
        public bool IsRealized => this.Relation.State.IsRealized;

        /// <summary>
        /// The parameter values of the instance
        /// </summary>
        public Dictionary<string, double> ParameterValues => this.Relation.InstanceParameterValuesPersistent;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="relation">The represented instance</param>
        public InstanceViewerInstanceVM(GeometricRelationship relation)
        {
            this.Relation = relation;
            this.Relation.PropertyChanged += Relation_PropertyChanged;
        }

        private void Relation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != null && propertyTranslation.TryGetValue(e.PropertyName, out var names))
                names.ForEach(x => NotifyPropertyChanged(x));
        }
    }
}
