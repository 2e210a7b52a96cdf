/*
 * Dock widget view model that holds the property groups shown in the property editor and acts as
 * the IPropertyEditorService through which other code sets or clears them. Replacing the
 * collection through Items disposes the previous groups when they were handed over with the
 * dispose flag set. SortMode reads and writes the application-wide setting instead of a field.
 */
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using ComponentBuilder.Settings;
using System.Collections.Generic;

namespace ComponentBuilder.ViewNEW.PropertyEditor
{
    [ContextRibbonGroup(false)]
    public class PropertyEditorVM : BaseDockWidgetVM, IPropertyEditorService
    {
        private IReadOnlyCollection<PropertyItemsGroup> items = null;
        private bool disposeItems = true;

        /// <summary>
        /// The collection of PropertyItems
        /// </summary>
        public IReadOnlyCollection<PropertyItemsGroup> Items
        {
            get => items;
            private set
            {
                //If we hold references to disposable items, dispose them now
                if (this.disposeItems && this.items != null) this.items.ForEach(x => x.Dispose());
                //Apply new items
                this.items = value;
                
                this.NotifyPropertyChanged(nameof(Items));
            }
        }

        private PropertyItemsGroup selectedGroup = null;
        public PropertyItemsGroup SelectedGroup
        {
            get => selectedGroup;
            set
            {
                this.selectedGroup = value;
                this.NotifyPropertyChanged(nameof(SelectedGroup));
            }
        }

        public PropertyEditorSortMode SortMode
        {
            get => AppSettings.Instance.PropertySortMode;
            set => AppSettings.Instance.PropertySortMode = value;
        }

        public PropertyEditorVM(IServicesProvider serviceProvider) : base("PropertyEditorVM", serviceProvider)
        {
            this.Title = SIMULTAN.Lang.CM_TITLE_PROPERTYEDITOR;
        }

        public void ClearItems()
        {
            this.Items = null;
        }

        public void SetItems(IReadOnlyCollection<PropertyItemsGroup> items, bool dispose = true)
        {
            // Items is assigned before disposeItems is updated, so the outgoing collection is
            // disposed under the flag that came with it. The new flag only takes effect when this
            // collection is later replaced or cleared.
            this.Items = items;
            this.disposeItems = dispose;
        }
    }
}
