using SIMULTAN.Util;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ParameterStructure.SitePlanner.ValueMapping
{
    /// <summary>
    /// The value mappings of a site planner project. When enabled, buildings are coloured by the active association.
    /// </summary>
    public class ValueMap : PropertyChangedBase
    {
        /// <summary>
        /// Whether buildings are coloured by the value mapping
        /// </summary>
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                if (this.SetProperty(ref this.isEnabled, value))
                    this.OnValueMappingChanged();
            }
        }
        private bool isEnabled;

        /// <summary>
        /// The value mappings
        /// </summary>
        public ObservableCollection<ValueMappingAssociation> ParametersAssociations { get; } = new ObservableCollection<ValueMappingAssociation>();

        /// <summary>
        /// The index of the active association in <see cref="ParametersAssociations"/>, -1 for none.
        /// Kept inside the list when associations are removed.
        /// </summary>
        public int ActiveParametersAssociationIndex
        {
            get { return this.activeIndex; }
            set
            {
                if (this.SetProperty(ref this.activeIndex, value))
                {
                    this.NotifyPropertyChanged(nameof(ActiveParametersAssociation));
                    this.OnValueMappingChanged();
                }
            }
        }
        private int activeIndex = -1;

        /// <summary>
        /// The active association, null when there is none
        /// </summary>
        public ValueMappingAssociation ActiveParametersAssociation =>
            this.activeIndex >= 0 && this.activeIndex < this.ParametersAssociations.Count ? this.ParametersAssociations[this.activeIndex] : null;

        /// <summary>
        /// Raised when the colours of the buildings may have changed: the map was switched on or off, another association
        /// became active, or the settings of the active association changed
        /// </summary>
        public event EventHandler ValueMappingChanged;

        /// <summary>
        /// Creates an empty, disabled value map
        /// </summary>
        public ValueMap()
        {
            this.ParametersAssociations.CollectionChanged += this.ParametersAssociations_CollectionChanged;
        }

        private void ParametersAssociations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (ValueMappingAssociation association in e.OldItems)
                    association.Parameters.ParametersChanged -= this.Parameters_ParametersChanged;
            if (e.NewItems != null)
                foreach (ValueMappingAssociation association in e.NewItems)
                    association.Parameters.ParametersChanged += this.Parameters_ParametersChanged;

            if (this.activeIndex >= this.ParametersAssociations.Count)
                this.ActiveParametersAssociationIndex = this.ParametersAssociations.Count - 1;
            else if (this.activeIndex < 0 && this.ParametersAssociations.Count > 0)
                this.ActiveParametersAssociationIndex = 0;
            else
            {
                this.NotifyPropertyChanged(nameof(ActiveParametersAssociation));
                this.OnValueMappingChanged();
            }
        }

        private void Parameters_ParametersChanged(object sender, EventArgs e)
        {
            if (this.ActiveParametersAssociation?.Parameters == sender)
                this.OnValueMappingChanged();
        }

        private void OnValueMappingChanged()
        {
            this.ValueMappingChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
