/*
 * Presents a site planner project's value map as a list of table associations, one of them active.
 * Changing the active association rebuilds the color map and prefilter lists through
 * InitValueParameters. Choosing a color map or prefilter writes it back to the active
 * association's parameters. The association list mirrors the model collection through its
 * CollectionChanged event, so adds and removes go through ValueMap and the view list follows.
 * Timeline headers are recomputed whenever the prefilter or the component index usage changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using ParameterStructure.SimObjects;
using ParameterStructure.SitePlanner.ValueMapping;
using ParameterStructure.SitePlanner.ValueMapping.Maps;
using ParameterStructure.SitePlanner.ValueMapping.Prefilters;
using ParameterStructure.Values;
using SIMULTAN;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Services.GenericWPFService.ValueFieldFilters;
using SIMULTAN.Util;
using SitePlanner.ValueMapping.Prefilters;
using SimMultiValueBigTable = ParameterStructure.Values.MultiValueBigTable;

namespace SitePlanner.ValueMapping
{
    /// <summary>
    /// ViewModel for <see cref="ValueMappingWidget"></see>
    /// </summary>
    public class ValueMappingWidgetVM : ServiceProviderVM
    {
        /// <summary>
        /// Null when no site planner document is active; the commands and IsEnabled check this
        /// first.
        /// </summary>
        public ValueMap ValueMap { get; private set; }

        /// <summary>
        /// Indicates whether value mapping is enabled or not.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // Reports false without a value map, and the setter ignores writes in that case.
                if (ValueMap is null)
                {
                    return false;
                }

                return ValueMap.IsEnabled;
            }
            set
            {
                if (ValueMap != null)
                {
                    ValueMap.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// Collection of <see cref="ValueMappingAssociationVM"></see> for this <see cref="ValueMap"></see>
        /// </summary>
        public ObservableCollection<ValueMappingAssociationVM> ParametersAssociations { get; private set; }

        /// <summary>
        /// Holds the one association whose PropertyChanged this view model is subscribed to; the
        /// setter moves that subscription on every change.
        /// </summary>
        private ValueMappingAssociationVM activeParametersAssociation;
        /// <summary>
        /// Represents the currently selected <see cref="ValueMappingAssociationVM"></see>
        /// </summary>
        public ValueMappingAssociationVM ActiveParametersAssociation
        {
            get => activeParametersAssociation;
            set
            {
                if (activeParametersAssociation != value)
                {
                    // Unsubscribing the old association first means only the active one can
                    // trigger timeline range updates.
                    if (activeParametersAssociation != null)
                    {
                        activeParametersAssociation.PropertyChanged -= ActiveParametersAssociation_PropertyChanged;
                    }

                    activeParametersAssociation = value;
                    // Stores the index in the model so a later widget view model for the same map
                    // reselects it. A value not found in ParametersAssociations, including null,
                    // stores -1.
                    ValueMap.ActiveParametersAssociationIndex = ParametersAssociations.IndexOf(value);

                    if (activeParametersAssociation != null)
                    {
                        activeParametersAssociation.PropertyChanged += ActiveParametersAssociation_PropertyChanged;
                    }

                    // Rebuilds ColorMaps and Prefilters for the new association before notifying,
                    // so bindings see lists that match the new selection.
                    InitValueParameters();
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsValueMappingAvailable => ParametersAssociations.Count != 0;

        private ValueToColorMapVM valueToColorMapVM;
        public ValueToColorMapVM ValueToColorMapVM
        {
            get => valueToColorMapVM;
            set
            {
                if (value != valueToColorMapVM)
                {
                    valueToColorMapVM = value;

                    // Writes back to the model only when the selection differs, so
                    // InitValueParameters reselecting the stored map leaves the parameters
                    // unchanged.
                    if (value != null && ValueMap.ActiveParametersAssociation != null
                        && ValueMap.ActiveParametersAssociation.Parameters.ValueToColorMap != value.ValueToColorMap)
                    {
                        ValueMap.ActiveParametersAssociation.Parameters.ValueToColorMap = value.ValueToColorMap;
                    }

                    NotifyPropertyChanged();
                }
            }
        }

        private ValuePrefilterVM valuePrefilterVM;
        public ValuePrefilterVM ValuePrefilterVM
        {
            get => valuePrefilterVM;
            set
            {
                if (valuePrefilterVM != value)
                {
                    valuePrefilterVM = value;

                    // Uses the same write-back guard; a changed prefilter also needs fresh
                    // timeline headers, which come from the table headers chosen by
                    // ComponentIndexUsage.
                    if (value != null && ValueMap.ActiveParametersAssociation != null
                        && ValueMap.ActiveParametersAssociation.Parameters.ValuePreFilter != value.ValuePreFilter)
                    {
                        ValueMap.ActiveParametersAssociation.Parameters.ValuePreFilter = value.ValuePreFilter;
                        SetTimelineRange(ValueMap.ActiveParametersAssociation.Parameters);
                    }

                    NotifyPropertyChanged();
                    // IsTimelineAvailable depends on the stored prefilter type, so it is raised
                    // again with every selection change.
                    NotifyPropertyChanged(nameof(IsTimelineAvailable));
                }
            }
        }

        /// <summary>
        /// Indicates whether timeline prefilter is used for the active <see cref="ValueMappingAssociation"></see>
        /// </summary>
        public bool IsTimelineAvailable => IsValueMappingAvailable 
            && ValueMap.ActiveParametersAssociation?.Parameters.ValuePreFilter is IValueTimelinePrefilter;

        public ObservableCollection<ValueToColorMapVM> ColorMaps { get; private set; }

        public ObservableCollection<ValuePrefilterVM> Prefilters { get; private set; }

        public ICommand LoadTableCommand { get; private set; }
        public ICommand DeleteAssociationCommand { get; private set; }

        public ValueMappingWidgetVM(IServicesProvider servicesProvider, ValueMap valueMap) : base(servicesProvider)
        {
            // valueMap may be null, which gives empty lists and commands that return at once.
            ValueMap = valueMap;

            LoadTableCommand = new LCommand((x) => { OnLoadTableCommand(); } );
            DeleteAssociationCommand = new LCommand((x) => { OnDeleteAssociationCommand();  });

            ColorMaps = new ObservableCollection<ValueToColorMapVM>();
            Prefilters = new ObservableCollection<ValuePrefilterVM>();

            if (valueMap != null)
            {
                // Wraps each existing model association in order, so indices here match the
                // model's and ActiveParametersAssociationIndex.
                ParametersAssociations = new ObservableCollection<ValueMappingAssociationVM>
                    (valueMap.ParametersAssociations.Select((x) => { return new ValueMappingAssociationVM(x); }));

                // Keeps the wrapper list in step with later model adds and removes; Dispose
                // detaches this handler.
                valueMap.ParametersAssociations.CollectionChanged += ParametersAssociations_CollectionChanged;

                if (ParametersAssociations.Count > 0)
                {
                    // Restores the stored selection; the stored index must be within range here,
                    // or indexing throws.
                    ActiveParametersAssociation = ParametersAssociations[ValueMap.ActiveParametersAssociationIndex];
                }
            }
            else
            {
                ParametersAssociations = new ObservableCollection<ValueMappingAssociationVM>();
            }

            // With no active association this sets both selections to null; otherwise it repeats
            // the rebuild the setter already did.
            InitValueParameters();
        }

        /// <summary>
        /// Fills ColorMaps and Prefilters with new wrappers for every map and prefilter registered
        /// on the active association. It selects the ones whose model objects equal those stored in
        /// the parameters.
        /// </summary>
        private void InitValueParameters()
        {
            if (ActiveParametersAssociation != null)
            {
                ValueMappingParameters parameters = ActiveParametersAssociation.ValueMappingAssociation.Parameters;

                // Clearing first discards wrappers from the previous association; selection is
                // matched against the model objects, not the wrappers.
                ColorMaps.Clear();
                foreach (var cm in parameters.RegisteredColorMaps)
                {
                    var vColorMap = GetValueToColorVM(cm);

                    ColorMaps.Add(vColorMap);
                    // If no registered map equals the stored one, ValueToColorMapVM keeps its
                    // previous value.
                    if (cm == parameters.ValueToColorMap)
                        ValueToColorMapVM = vColorMap;
                }

                Prefilters.Clear();
                foreach (var pf in parameters.RegisteredValuePrefilters)
                {
                    var vPref = GetValuePrefilterVM(pf);

                    Prefilters.Add(vPref);
                    if (pf == parameters.ValuePreFilter)
                        ValuePrefilterVM = vPref;
                }

                // Runs after Prefilters is rebuilt because SetTimelineRange looks up the timeline
                // wrapper in that list, and First throws if none is present.
                SetTimelineRange(parameters);
            }
            else
            {
                // The setters skip the model write-back for null, so the association parameters
                // stay untouched.
                ValueToColorMapVM = null;
                ValuePrefilterVM = null;
            }
        }

        #region dispose
        
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                // Detaches both subscriptions, the one made in the constructor and the one made in
                // the ActiveParametersAssociation setter.
                if (ValueMap != null)
                {
                    ValueMap.ParametersAssociations.CollectionChanged -= ParametersAssociations_CollectionChanged;
                }

                if (ActiveParametersAssociation != null)
                {
                    ActiveParametersAssociation.PropertyChanged -= ActiveParametersAssociation_PropertyChanged;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Shows a value selection dialog and adds a new association with the given <see cref="SimMultiValueBigTable"></see>
        /// </summary>
        private void OnLoadTableCommand()
        {
            // Without a value map there is nothing to add an association to.
            if (ValueMap is null)
            {
                return;
            }

            var tableService = ServiceProvider.GetService<IValueFieldSelectionService>();
            // Only big-table value fields are offered; the cast uses as, so a cancelled or other
            // selection gives null and nothing is added.
            var selectedTable = tableService.SelectValueField(new ValueFieldTypeFilter
                    (new List<MultiValueType>() { MultiValueType.BIGTABLE}), null) as SimMultiValueBigTable;

            if (selectedTable != null)
            {
                var name = selectedTable.Name;

                var associateParam = new ValueMappingParameters(selectedTable);
                var valueAssociation = new ValueMappingAssociation(name, associateParam);
                // Adding to the model raises CollectionChanged, whose handler updates
                // ParametersAssociations; the next line then takes its last entry as the new
                // association.
                ValueMap.ParametersAssociations.Add(valueAssociation);

                ActiveParametersAssociation = ParametersAssociations.Last();
                NotifyPropertyChanged(nameof(IsValueMappingAvailable));
            }
        }

        private void OnDeleteAssociationCommand()
        {
            if (ValueMap is null)
            {
                return;
            }

            // Removes the model's active association; its wrapper leaves ParametersAssociations
            // through the CollectionChanged handler.
            ValueMap.ParametersAssociations.Remove(ValueMap.ActiveParametersAssociation);

            // The first remaining association becomes active; with none left,
            // ActiveParametersAssociation is not reassigned here.
            if (ParametersAssociations.Count > 0)
            {
                ActiveParametersAssociation = ParametersAssociations.First();
            }

            NotifyPropertyChanged(nameof(IsValueMappingAvailable));
        }

        /// <summary>
        /// Sets the timeline prefilter's range to the table's column or row header names. Headers
        /// that parse as dates are rewritten in the current culture's general short date and time
        /// format.
        /// </summary>
        private void SetTimelineRange(ValueMappingParameters parameters)
        {
            if (parameters.ValuePreFilter is IValueTimelinePrefilter prefilter)
            {
                // LinkedColumn uses the column headers; every other ComponentIndexUsage uses the
                // row headers.
                List<string> headers = (parameters.ComponentIndexUsage == ComponentIndexUsage.LinkedColumn ?
                            parameters.ValueTable.ColumnHeaders : parameters.ValueTable.RowHeaders).Select(x => x.Name).ToList();

                var vTimelinePrefilter = this.Prefilters.First(x => x is TimelinePrefilterVM) as TimelinePrefilterVM;

                for (int i = 0; i < headers.Count; i++)
                {
                    // DateTime.TryParse reads the header with the current culture; headers that do
                    // not parse are passed on unchanged.
                    if (DateTime.TryParse(headers[i], out DateTime date))
                    {
                        headers[i] = date.ToString("g", CultureInfo.CurrentCulture);
                    }
                }

                prefilter.SetRange(headers);
            }
        }

        /// <summary>
        /// Chooses the wrapper's localized name by concrete map type; any other IValueToColorMap
        /// throws, which aborts InitValueParameters.
        /// </summary>
        private ValueToColorMapVM GetValueToColorVM(IValueToColorMap map)
        {
            if (map is MultiThresholdColorMap mtm)
            {
                return new Maps.MarkerColorMapVM(mtm, Lang.SP_VALUE_MAPPING_METHOD_MULTITHRESHOLD);
            }
            else if (map is MultiLinearGradientColorMap mlgm)
            {
                return new Maps.MarkerColorMapVM(mlgm, Lang.SP_VALUE_MAPPING_METHOD_MULTIGRADIENT);
            }
            else
            {
                throw new ArgumentException("color map not found");
            }
        }

        /// <summary>
        /// Timeline prefilters get TimelinePrefilterVM, aggregation prefilters get
        /// AggregationPrefilterVM, and any other type throws.
        /// </summary>
        private ValuePrefilterVM GetValuePrefilterVM(IValuePrefilter prefilter)
        {
            if (prefilter is TimelinePrefilter tpm)
            {
                return new TimelinePrefilterVM(tpm);
            }
            else if (prefilter is AggregationPrefilter apm)
            {
                return new AggregationPrefilterVM(apm);
            }
            else
            {
                throw new ArgumentException("prefilter not found");
            }
        }

        #region event handlers

        /// <summary>
        /// Only ComponentIndexUsage matters here, because it switches whether column or row headers
        /// feed the timeline.
        /// </summary>
        private void ActiveParametersAssociation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vValueMapping = (ValueMappingAssociationVM)sender;

            if (e.PropertyName == nameof(vValueMapping.ValueMappingAssociation.Parameters.ComponentIndexUsage))
            {
                SetTimelineRange(vValueMapping.ValueMappingAssociation.Parameters);
            }
        }

        private void ParametersAssociations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Mirrors the model change into ParametersAssociations, wrapping each added model item
            // in a new ValueMappingAssociationVM.
            e.HandleCollectionChanged(ParametersAssociations, x => new ValueMappingAssociationVM(x));
        }

        #endregion
    }
}
