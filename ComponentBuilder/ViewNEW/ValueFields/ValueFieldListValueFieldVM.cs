using ParameterStructure.Component;
using ParameterStructure.Values;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// A view model handling selection, filtering, grouping, editing, removing of a <see cref="MultiValue"/> in the <see cref="ValueFieldListVM"/>
    /// </summary>
    public class ValueFieldListValueFieldVM : ReadonlyValueFieldVM
    {
        /// <summary>
        /// These shadow the base class fields with the same values; both are set from the same
        /// constructor arguments.
        /// </summary>
        private MultiValue field;
        private IServicesProvider serviceProvider;
        private ValueFieldListVM parentVM;

        /// <summary>
        /// Command to edit the encapsulated <see cref="MultiValue"/>
        /// </summary>
        public ICommand EditCommand { get; private set; }
        /// <summary>
        /// Command to duplicate the encapsulated <see cref="MultiValue"/>
        /// </summary>
        public ICommand DuplicateCommand { get; private set; }
        /// <summary>
        /// Command to remove the encapsulated <see cref="MultiValue"/>
        /// </summary>
        public ICommand RemoveCommand { get => parentVM.RemoveCommand; }
        /// <summary>
        /// Command to remove unused <see cref="MultiValue"/>s
        /// </summary>
        public ICommand RemoveUnusedComand { get => parentVM.RemoveUnusedCommand; }

        /// <summary>
        /// Creates a new <see cref="ValueFieldListValueFieldVM"/>
        /// </summary>
        /// <param name="field">The encapsulated <paramref name="field"/></param>
        /// <param name="parentVM">The parent view model</param>
        /// <param name="serviceProvider">A <see cref="IServicesProvider"/> to access additional services</param>
        public ValueFieldListValueFieldVM(MultiValue field, ValueFieldListVM parentVM, IServicesProvider serviceProvider)
           : base(field, serviceProvider)
        {
            this.field = field;
            this.serviceProvider = serviceProvider;
            this.parentVM = parentVM;

            this.EditCommand = new LCommand(x => OnEditCommand());
            this.DuplicateCommand = new LCommand(x => OnDuplicateCommand());

            // The base constructor already does this.
            this.IsSelected = false;

            // The handler is never removed here, so the field keeps this view model alive for as
            // long as it lives.
            this.field.PropertyChanged += Field_PropertyChanged;
        }

        private void Field_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes named in propertyTranslation are passed on; all other property changes
            // of the field are ignored.
            if (propertyTranslation.TryGetValue(e.PropertyName, out var translatedProperty))
                NotifyPropertyChanged(translatedProperty);
        }

        /// <summary>
        /// Maps a property name on MultiValue to the matching property here, so MultiValue.Name
        /// raises Name.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> propertyTranslation = new System.Collections.Generic.Dictionary<string, string>()
        {
            {nameof(MultiValue.Name), nameof(Name) }
        };

        private void OnEditCommand()
        {
            this.StartEdit();
        }

        private void OnDuplicateCommand()
        {
            // The copy goes into the manager's record; it is not added to any list here.
            this.parentVM.ValueFieldManager.CopyRecord(this.field);
        }

        /// <summary>
        /// Opens a new editor widget for this value field or focuses the widget if it already exists
        /// </summary>
        /// <returns>The opened <see cref="BaseEditMultiValueVM"/>, or null when the field type has no editor</returns>
        public BaseEditMultiValueVM StartEdit()
        {
            // The widget is looked up by this view model, so a different view model wrapping the
            // same field opens a second editor.
            var widgetService = serviceProvider.GetService<IEditorWidgetService>();

            // Each branch looks for an existing editor of its own type; if one is found under
            // another type, the cast gives null and a new editor is opened.
            if (this.field is MultiValueTable)
            {
                var widget = widgetService.Find(this) as EditMultiValueTableWidgetVM;
                if (widget == null)
                {
                    widget = new EditMultiValueTableWidgetVM((MultiValueTable)this.field, serviceProvider);
                    widgetService.Open(this, widget);
                }
                else
                {
                    widget.IsFocused = true;
                }
                return widget;
            }
            else if (this.field is MultiValueFunction)
            {
                var widget = widgetService.Find(this) as EditMultiValueFunctionWidgetVM;
                if (widget == null)
                {
                    widget = new EditMultiValueFunctionWidgetVM((MultiValueFunction)this.field, this.parentVM.ValueFieldManager, this.parentVM.MainWindowVM, serviceProvider);
                    widgetService.Open(this, widget);
                }
                else
                {
                    widget.IsFocused = true;
                }
                return widget;
            }
            else if (this.field is MultiValueBigTable)
            {
                var widget = widgetService.Find(this) as EditMultiValueBigTableWidgetVM;
                if (widget == null)
                {
                    widget = new EditMultiValueBigTableWidgetVM((MultiValueBigTable)this.field, serviceProvider);
                    widgetService.Open(this, widget);
                }
                else
                {
                    widget.IsFocused = true;
                }
                return widget;
            }
            else
                return null;
        }
    }
}
