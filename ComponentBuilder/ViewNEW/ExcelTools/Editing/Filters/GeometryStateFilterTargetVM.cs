using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI;
using SIMULTAN.Util;
using System;
using ParameterStructure.EXCEL;
using SIMULTAN.UI.Filters;
using ParameterStructure.Component;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SIMULTAN.Exceptions;
using ParameterStructure.Geometry;
using SIMULTAN.UI.Controls.TypeEditors;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters
{
    /// <summary>
    /// VM that transforms the current filter into the more DisplayFriendly <see cref="GeometryRelationAndNetworkState"/> class
    /// </summary>
    public class GeometryStateFilterTargetVM : BaseFilterTargetVM
    {
        /// <summary>
        /// Bool filter that indicates if the geometry relation is realized
        /// </summary>
        public bool IsRealized
        {
            // FilterObject must hold a GeometryRelationState; otherwise the cast throws.
            get { return ((GeometryRelationState)this.FilterObject).IsRealized; }
            set
            {
                var geom = (GeometryRelationState)this.FilterObject;
                // The state is replaced by a new one and not mutated, so the list entry is
                // rewritten and observers of Filters are notified.
                this.FilterObject = new GeometryRelationState(geom.Type, value);
                this.NotifyPropertyChanged(nameof(State));
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The states to choose from, one per relation type, with the flags the <see cref="State"/> getter reports
        /// </summary>
        public static IEnumerable<GeometryRelationAndNetworkState> AvailableStates { get; } = Enum.GetValues(typeof(GeometryRelationType)).Cast<GeometryRelationType>()
            .Select(x => new GeometryRelationAndNetworkState(new GeometryRelationState(x, false), false)).ToList();

        /// <summary>
        /// Filter that indicates if the geometry is realized or in a network, or not set
        /// </summary>
        public GeometryRelationAndNetworkState State
        {
            // Only the relation type is shown here; both flags are reported as false. IsRealized
            // is edited through its own property.
            get { return new GeometryRelationAndNetworkState(new GeometryRelationState(((GeometryRelationState)this.FilterObject).Type, false), false); }
            set
            {
                var geom = (GeometryRelationState)this.FilterObject;
                // Takes only the type from the chosen value and keeps the current IsRealized flag.
                this.FilterObject = new GeometryRelationState(value.GeometryState.Type, geom.IsRealized);
                this.NotifyPropertyChanged();
                this.NotifyPropertyChanged(nameof(IsRealized));
            }
        }

        public GeometryStateFilterTargetVM(ObservableCollection<(string, object)> filters, int index) : base(filters, index)
        {
        }
    }
}
