using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using ParameterStructure.Geometry;
using SIMULTAN.UI;
using SIMULTAN.Util;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters
{
    /// <summary>
    /// The view model used to edit <see cref="ExcelMappingRule.PatternsToMatchInPropertyOfNode"/> and <see cref="ExcelMappingRule.PatternsToMatchInPropertyOfParent"/> <br></br>
    /// This uses the <see cref="ExcelMappingSourceProperty"/> info to create an appropriate view model for the target based on the key.
    /// </summary>
    public class ExcelMappingRuleFilterVM : ViewModelBase
    {
        private BaseFilterTargetVM filterTarget;

        /// <summary>
        /// Gets the index of the item in the <see cref="FilterList"/>
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Gets the filter list
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<(string, object)> FilterList { get; }

        /// <summary>
        /// Gets a list of available filter properties
        /// </summary>
        public System.Collections.Generic.IEnumerable<ExcelMappingSourceProperty> AvailableFilterProperties { get; }

        /// <summary>
        /// Gets a view on the <see cref="AvailableFilterProperties"/>
        /// </summary>
        public ICollectionView AvailableFilterPropertiesView { get; }


        /// <summary>
        /// Gets or sets the currently selected property to filter on.
        /// </summary>
        public ExcelMappingSourceProperty SelectedProperty
        {
            // Looks up by the property name in the list slot. Returns null when no available
            // property matches that name.
            get => AvailableFilterProperties.FirstOrDefault(x => x.PropertyName == this.FilterList[Index].Item1);
            set
            {
                // Null and the current property are ignored, so re-selecting the same entry keeps
                // the existing filter value.
                if (value != null && this.FilterList[Index].Item1 != value.PropertyName)
                {
                    // Replacing the tuple resets the value to the new type's default, because the
                    // old value may not fit the new property type.
                    this.FilterList[Index] = (value.PropertyName, DefaultValue(value.PropertyType, value.FilterKey));
                    NotifyPropertyChanged(nameof(SelectedProperty));
                    // Runs after the list entry is replaced so the new target reads the reset
                    // value.
                    this.UpdateFilterTarget();
                }
            }
        }

        /// <summary>
        /// Gets the filter target VM
        /// </summary>
        public BaseFilterTargetVM FilterTarget
        {
            get => filterTarget;
            set
            {
                if (filterTarget != value)
                {
                    // The previous target is disposed before it is dropped so its event handlers
                    // are detached.
                    filterTarget?.Dispose();
                    filterTarget = value;
                    NotifyPropertyChanged(nameof(FilterTarget));
                }
            }
        }

        /// <summary>
        /// Gets a command to remove this filter
        /// </summary>
        public ICommand RemoveCommand { get; }

        /// <summary>
        /// Gets whether this filter can be removed from the list
        /// </summary>
        public bool CanDelete { get; }


        /// <summary>
        /// Creates a new ExcelMappingRuleFilterVM
        /// </summary>
        public ExcelMappingRuleFilterVM(int index, System.Collections.ObjectModel.ObservableCollection<(string, object)> filterList,
            System.Collections.Generic.IEnumerable<ExcelMappingSourceProperty> availableFilterProperties,
            System.ComponentModel.ICollectionView availableFilterPropertiesView, bool canDelete = true)
        {
            this.CanDelete = canDelete;
            this.Index = index;
            this.FilterList = filterList;

            this.AvailableFilterProperties = availableFilterProperties;
            this.AvailableFilterPropertiesView = availableFilterPropertiesView;

            // Runs before RemoveCommand exists, so FilterTarget is set first.
            UpdateFilterTarget();

            this.RemoveCommand = new LCommand(x => OnRemoveCommand(), x => CanDelete);
        }


        /// <summary>
        /// Occurs when the remove command is executed.
        /// Removes this filter from the <see cref="FilterList"/>
        /// </summary>
        private void OnRemoveCommand()
        {
            // Removal shifts later entries down, but their Index values stay fixed. The owner must
            // rebuild or update the view models that follow.
            this.FilterList.RemoveAt(Index);
        }

        /// <summary>
        /// Recreates the filter target and notifies about a changed selected property.
        /// </summary>
        public void Update()
        {
            UpdateFilterTarget();
            NotifyPropertyChanged(nameof(SelectedProperty));
        }

        /// <summary>
        /// Picks the target view model from the selected property. A property whose type matches no
        /// branch leaves the previous target in place.
        /// </summary>
        private void UpdateFilterTarget()
        {
            var selectedProperty = this.SelectedProperty;

            bool handled = false;
            // Throws a NullReferenceException when SelectedProperty is null, that is when the
            // stored name matches no available property.
            if (selectedProperty.FilterKey != null)
            {
                if (selectedProperty.FilterKey == "Slot")
                {
                    FilterTarget = new SlotFilterTargetVM(this.FilterList, Index);
                    handled = true;
                }
                else if (selectedProperty.FilterKey == "Strategy")
                {
                    // The list value itself is the node. If it is not an ExcelMappingNode, the
                    // target receives null.
                    FilterTarget = new TraversalStrategyFilterTargetVM(this.FilterList[Index].Item2 as ExcelMappingNode);
                    handled = true;
                }
            }

            // Filter keys take precedence over the property type, because a keyed property may
            // also have a plain type such as string.
            if (!handled)
            {
                // Do this last, after custom properties
                if (selectedProperty.PropertyType == typeof(string))
                {
                    FilterTarget = new StringFilterTargetVM(this.FilterList, Index);
                }
                else if (selectedProperty.PropertyType == typeof(int))
                {
                    FilterTarget = new IntegerFilterTargetVM(this.FilterList, Index);
                }
                else if (selectedProperty.PropertyType == typeof(long))
                {
                    FilterTarget = new Int64FilterTargetVM(this.FilterList, Index);
                }
                else if (selectedProperty.PropertyType == typeof(bool))
                {
                    FilterTarget = new BooleanFilterTargetVM(this.FilterList, Index);
                }
                else if (selectedProperty.PropertyType == typeof(double))
                {
                    FilterTarget = new DoubleFilterTargetVM(this.FilterList, Index);
                }
                else if (selectedProperty.PropertyType == typeof(Category))
                {
                    FilterTarget = new CategoryFilterTargetVM(this.FilterList, Index);
                }
                else if (selectedProperty.PropertyType == typeof(InfoFlow))
                {
                    FilterTarget = new InfoFlowFilterTargetVM(this.FilterList, Index);
                }
                else if (selectedProperty.PropertyType == typeof(GeometryRelationState))
                {
                    FilterTarget = new GeometryStateFilterTargetVM(this.FilterList, Index);
                }
            }

        }


        /// <summary>
        /// Gets the default value for a type
        /// </summary>
        /// <param name="type">The type to get the default value for</param>
        /// <param name="filterKey">An optional filter key (like "Slot" or "Strategy")</param>
        /// <returns>The default value for the type</returns>
        /// <exception cref="NotSupportedException">Thrown when the type is not supported</exception>
        public static object DefaultValue(Type type, string filterKey)
        {
            //Filter Key
            if (filterKey != null)
            {
                // Keyed defaults come first, so a Slot property gets this text even though its
                // type would yield an empty string.
                if (filterKey == "Slot") { return "Undefined Slot"; }
                else if (filterKey == "Strategy") { return TraversalStrategy.Ancestors; }
            }

            //Types
            if (type == typeof(string))
            {
                return "";
            }
            else if (type == typeof(int) || type == typeof(long))
            {
                // Boxed int 0 also for long; Int64FilterTargetVM accepts both.
                return 0;
            }
            else if (type == typeof(bool))
            {
                return true;
            }
            else if (type == typeof(double))
            {
                return 0.0;
            }
            else if (type == typeof(Category))
            {
                return Category.Undefined;
            }
            else if (type == typeof(InfoFlow))
            {
                return InfoFlow.Undefined;
            }
            else if (type == typeof(GeometryRelationState))
            {
                // Both arguments are fixed: relation type Undefined and false.
                return new GeometryRelationState(GeometryRelationType.Undefined, false);
            }

            //Unsupported type
            throw new NotSupportedException("Type not supported");

        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // Goes through the setter so the current target is disposed.
                this.FilterTarget = null;
            }

            base.Dispose(disposing);
        }
    }
}
