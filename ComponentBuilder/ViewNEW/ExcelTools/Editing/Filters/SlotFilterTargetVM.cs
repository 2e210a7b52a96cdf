using ParameterStructure.Component;
using ParameterStructure.Geometry;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters
{
    /// <summary>
    /// The view model used for <see cref="Slot"/> filtering. The filter can use the Extension and the simple Slot
    /// </summary>
    public class SlotFilterTargetVM : BaseFilterTargetVM
    {
        private string slot;
        private string extension;

        /// <summary>
        /// Gets or sets the filter slot
        /// </summary>
        public string Slot
        {
            get => slot;
            set
            {
                // Each setter rebuilds the combined string and then re-splits it, so both fields
                // always reflect the parsed value.
                slot = value;
                Set();
            }
        }
        /// <summary>
        /// Gets or sets the filter extension
        /// </summary>
        public string Extension
        {
            get => extension;
            set
            {
                extension = value;
                Set();
            }
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="filters">The filter value list</param>
        /// <param name="index">The index of the filter value</param>
        public SlotFilterTargetVM(System.Collections.ObjectModel.ObservableCollection<(string, object)> filters, int index) : base(filters, index)
        {
            // Fills slot and extension from the stored combined string.
            Update();
        }
        private void Set()
        {
            var combined = slot;
            // Only the empty string skips the suffix. A null extension still appends "_0".
            if (extension != "")
            {
                // Example: slot "Wall" and extension "3" give "Wall_03".
                combined += "_0" + extension;
            }

            // Writing first and then re-parsing keeps the displayed parts consistent with whatever
            // SplitExtensionSlot gives back.
            this.FilterObject = combined;
            Update();
        }

        private void Update()
        {
            (slot, extension, _) = ComponentUtils.SplitExtensionSlot((string)this.FilterObject);
            NotifyPropertyChanged(nameof(Slot));
            NotifyPropertyChanged(nameof(Extension));
        }
    }
}
