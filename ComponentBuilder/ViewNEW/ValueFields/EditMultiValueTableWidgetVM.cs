/*
 * View model for editing a plain multi-value table; its only logic keeps the editor title
 * formatted from the table's current name. It subscribes to the table's PropertyChanged in the
 * constructor, rebuilds Title when Name changes and unsubscribes in Dispose.
 */
using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Component;
using ParameterStructure.Values;
using SIMULTAN;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.MultiValueControls;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System.ComponentModel;
using System.Windows;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// View Model for <see cref="EditMultiValueTableWidget"/>
    /// </summary>
    public class EditMultiValueTableWidgetVM : BaseEditMultiValueVM
    {
        /// <summary>
        /// The table to edit
        /// </summary>
        public MultiValueTable Table { get; private set; }

        /// <summary>
        /// Creates a new View Model
        /// </summary>
        /// <param name="table">The table to edit</param>
        /// <param name="services">The service provider</param>
        public EditMultiValueTableWidgetVM(MultiValueTable table, IServicesProvider services) : base("EditMultiValueTableVM", services)
        {
            Table = table;
            // The handler keeps the table referencing this view model until Dispose removes it.
            Table.PropertyChanged += Table_PropertyChanged;

            Title = string.Format(Lang.CM_MVT_EDITOR_TITLE_FORMAT, table.Name);
        }

        private void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Name change affects the title; other property changes are ignored.
            if (e.PropertyName == nameof(SimObject.Name))
            {
                Title = string.Format(Lang.CM_MVT_EDITOR_TITLE_FORMAT, Table.Name);
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Skips unsubscribing when the base already reports that this object was disposed.
            if (!IsDisposed)
            {
                Table.PropertyChanged -= Table_PropertyChanged;
            }

            base.Dispose(disposing);
        }
    }
}
