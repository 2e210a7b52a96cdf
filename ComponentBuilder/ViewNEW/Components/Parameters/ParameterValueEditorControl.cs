/*
 * WPF control that edits one numeric value shared by several ParameterValuePropertyVM items given
 * through Values. It subscribes to each item's PropertyChanged and re-raises the matching names on
 * itself. It recomputes shared-state flags (any value pointer, same value, same value field, same
 * pointer) and builds a pointer view model from the first item. Dropping a List of MultiValue from
 * this application assigns the list's first entry to every item. Unloaded disposes the control: it
 * unsubscribes, stores and clears its Style, and drops the command and pointer view model. A later
 * Loaded restores all of this, so one instance can go through several unload and load cycles.
 */
using ParameterStructure.Values;
using SIMULTAN.UI.Utils;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Parameters
{
    /// <summary>
    /// Control for parameter editing. Combines the Parameter value TextBox, a Dropdown for Valuefields with a MultiValue Drop zone
    /// </summary>
    public class ParameterValueEditorControl : Control, INotifyPropertyChanged, IDisposable
    {
        #region Dependency Properties

        /// <summary>
        /// Any object type is accepted; entries that are not ParameterValuePropertyVM are ignored
        /// by every member that goes through ValuesTyped or the filtered subscriptions.
        /// </summary>
        public IEnumerable<object> Values
        {
            get { return (IEnumerable<object>)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }
        /// <summary>
        /// A lazy filter evaluated again on each access, and null whenever Values is null, which is
        /// why callers use ?. on it.
        /// </summary>
        private IEnumerable<ParameterValuePropertyVM> ValuesTyped => this.Values?.Where(x => x is ParameterValuePropertyVM).Select(x => (ParameterValuePropertyVM)x);
        /// <summary>
        /// The Values_Changed callback moves the PropertyChanged subscriptions from the old
        /// collection to the new one and refreshes the derived state.
        /// </summary>
        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register("Values", typeof(IEnumerable<object>), typeof(ParameterValueEditorControl),
                new PropertyMetadata(null, Values_Changed));

        /// <summary>
        /// Indicates that a valid drop data is present
        /// </summary>
        public bool HasValidDrop { get { return (bool)GetValue(HasValidDropProperty); } set { SetValue(HasValidDropProperty, value); } }
        /// <summary>
        /// Set to true while a drag passes CanDrop; it is reset on drag leave and after a drop that
        /// assigns a value field.
        /// </summary>
        public static readonly DependencyProperty HasValidDropProperty =
            DependencyProperty.Register(nameof(HasValidDrop), typeof(bool), typeof(ParameterValueEditorControl), new PropertyMetadata(false));

        /// <summary>
        /// Written by ValuePointerChanged: true when every item's pointer refers to the same value
        /// field as the first item's. Items without a pointer compare equal to each other, so a set
        /// with no pointers counts as the same.
        /// </summary>
        public bool HasSameValueField { get { return (bool)GetValue(HasSameValueFieldProperty); } set { SetValue(HasSameValueFieldProperty, value); } }
        public static readonly DependencyProperty HasSameValueFieldProperty =
            DependencyProperty.Register(nameof(HasSameValueField), typeof(bool), typeof(ParameterValueEditorControl), new PropertyMetadata(false));

        #endregion

        #region Properties

        private bool hasSameValue;
        /// <summary>
        /// Set by ValuePointerChanged; the event is raised only when the value actually changes.
        /// </summary>
        public bool HasSameValue
        {
            get { return hasSameValue; }
            set
            {
                if (hasSameValue != value)
                {
                    hasSameValue = value;
                    NotifyPropertyChanged(nameof(HasSameValue));
                }
            }
        }
        /// <summary>
        /// With Values null, the null-conditional result is null, and null != false makes this
        /// true. An empty collection gives Any = false, so it is not read-only. Otherwise it is
        /// read-only as soon as one item reports IsValueReadonly.
        /// </summary>
        public bool IsReadOnly => this.ValuesTyped?.Any(x => x.IsValueReadonly) != false;

        /// <summary>
        /// Shows the first item's value, or NaN when there are no items. Mixed values are signalled
        /// through HasSameValue, not here.
        /// </summary>
        public double Value { get => ValuesTyped?.Count() > 0 ? ValuesTyped.First().Value : double.NaN;
            set
            {
                // An edit is applied to all items or to none; a single read-only item blocks
                // writing to the others.
                if (!IsReadOnly)
                {
                    foreach (var item in this.ValuesTyped)
                    {
                        item.Value = value;
                    }
                }
            }
        }


        private ComponentBuilder.ViewNEW.Components.ValuePointer.BaseMVPointerVM valuePointerVM;
        /// <summary>
        /// The setter disposes the previous pointer view model before replacing it, so assigning
        /// null, as Dispose does, also releases the current one.
        /// </summary>
        public ComponentBuilder.ViewNEW.Components.ValuePointer.BaseMVPointerVM ValuePointerVM
        {
            get { return this.valuePointerVM; }
            set { this.valuePointerVM?.Dispose(); this.valuePointerVM = value; this.NotifyPropertyChanged(nameof(ValuePointerVM)); }
        }

        private bool hasSameValuePointer;
        /// <summary>
        /// True only when every item has a pointer for which IsSamePointer with the first item's
        /// pointer holds.
        /// </summary>
        public bool HasSameValuePointer
        {
            get { return this.hasSameValuePointer; }
            set
            {
                if (hasSameValuePointer != value)
                {
                    hasSameValuePointer = value;
                    NotifyPropertyChanged(nameof(HasSameValuePointer));
                }
            }
        }

        private bool hasValuePointer;
        /// <summary>
        /// True when at least one item has a value pointer.
        /// </summary>
        public bool HasValuePointer
        {
            get { return this.hasValuePointer; }
            set
            {
                if (hasValuePointer != value)
                {
                    hasValuePointer = value;
                    NotifyPropertyChanged(nameof(HasValuePointer));
                }
            }
        }

        /// <summary>
        /// An auto property, so Dispose and Loaded raise PropertyChanged for it by hand after
        /// replacing it.
        /// </summary>
        public ICommand EditCommand { get; private set; }
        #endregion


        #region Events

        /// <summary>
        /// Called when a property has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Fires the <see cref="PropertyChanged"/> event
        /// </summary>
        /// <param name="prop">The name of the changed property</param>
        protected void NotifyPropertyChanged(string prop)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
        #endregion

        /// <summary>
        /// Maps item property names to the names on this control whose values depend on them;
        /// Value_PropertyChanged re-raises the mapped names.
        /// </summary>
        private Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(ParameterValuePropertyVM.Value), new List<string>() { nameof(Value) } },
            { nameof(ParameterValuePropertyVM.IsValueReadonly), new List<string>() { nameof(IsReadOnly) } },
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterValueEditorControl"/> class.
        /// </summary>
        public ParameterValueEditorControl()
        {
            this.AllowDrop = true; // Allow drop overrides even when the standard drop is set to false

            this.EditCommand = new LCommand(x => this.OnEditCommand());
            // Unloading disposes the control, and the Loaded handler reverses that, because WPF
            // can unload and later reload the same element.
            this.Unloaded += this.ParameterValueEditorControl_Unloaded;
            this.Loaded += this.ParameterValueEditorControl_Loaded;
        }

        /// <summary>
        /// The Style that Dispose removed, kept so the next Loaded can put it back.
        /// </summary>
        private Style styleBeforeDispose;

        private void ParameterValueEditorControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first Loaded after construction does nothing, because isDisposed starts false
            // and Values_Changed has already set up the subscriptions.
            if (this.isDisposed)
            {
                this.isDisposed = false;
                // Dispose set Style to null as a local value; clearing it lets the implicit or
                // default style apply again when there is no saved style to restore.
                this.ClearValue(StyleProperty);
                if (this.styleBeforeDispose != null)
                    this.Style = this.styleBeforeDispose;
                this.EditCommand = new LCommand(x => this.OnEditCommand());
                this.NotifyPropertyChanged(nameof(EditCommand));
                if (Values != null)
                {
                    // Values_Changed may have subscribed while unloaded, so remove first to subscribe once.
                    Values.Where(x => x is ParameterValuePropertyVM).ForEach(x => ((ParameterValuePropertyVM)x).PropertyChanged -= this.Value_PropertyChanged);
                    Values.Where(x => x is ParameterValuePropertyVM).ForEach(x => ((ParameterValuePropertyVM)x).PropertyChanged += this.Value_PropertyChanged);
                }
                // Items may have changed while the control was unloaded, so values and pointer
                // flags are computed again.
                this.UpdateValues();
                this.ValuePointerChanged();
            }
        }

        private void ParameterValueEditorControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Dispose();
        }

        #region Dependency Properties Changed Callbacks

        /// <summary>
        /// Called when <see cref="ValuesProperty"/> changes
        /// </summary>
        private static void Values_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and is shared by all instances, so it works on the instance
            // passed in d.
            ParameterValueEditorControl control = d as ParameterValueEditorControl;
            if (control != null)
            {
                // Unsubscribing the old items stops a replaced collection from keeping this
                // control as a handler and pushing notifications to it.
                if (e.OldValue != null)
                {
                    ((IEnumerable<object>)e.OldValue).Where(x => x is ParameterValuePropertyVM).ForEach(x => ((ParameterValuePropertyVM)x).PropertyChanged -= control.Value_PropertyChanged);
                }
                if (e.NewValue != null)
                {
                    ((IEnumerable<object>)e.NewValue).Where(x => x is ParameterValuePropertyVM).ForEach(x => ((ParameterValuePropertyVM)x).PropertyChanged += control.Value_PropertyChanged);
                }

                // A new collection changes every derived property, so values and pointer state are
                // refreshed at once.
                control.UpdateValues();
                control.ValuePointerChanged();
            }
        }

        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.propertyTranslation.TryGetValue(e.PropertyName, out List<string> entries))
            {
                entries.ForEach(x => this.NotifyPropertyChanged(x));
            }

            // Both the value and the pointer feed the HasSame flags and the pointer view model, so
            // either change triggers a full recompute.
            if (e.PropertyName == nameof(ParameterValuePropertyVM.Value) || e.PropertyName == nameof(ParameterValuePropertyVM.ValuePointer))
            {
                this.ValuePointerChanged();
            }
        }

        private void UpdateValues()
        {
            this.NotifyPropertyChanged(nameof(IsReadOnly));
            this.NotifyPropertyChanged(nameof(Value));
        }
        #endregion

        #region Drop handling

        /// <summary>
        /// Effects start at None so invalid data shows a no-drop cursor. Only a valid drag is
        /// marked handled, which replaces any default handling by inner elements.
        /// </summary>
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (this.CanDrop(e.Data))
            {
                e.Effects = DragDropEffects.Move | DragDropEffects.Link;
                this.HasValidDrop = true;
                e.Handled = true;
            }

            base.OnPreviewDragOver(e);
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (this.CanDrop(e.Data))
            {
                e.Effects = DragDropEffects.Move | DragDropEffects.Link;
                this.HasValidDrop = true;
                e.Handled = true;
            }

            base.OnPreviewDragEnter(e);
        }

        /// <summary>
        /// Leaving the control clears the highlight whether or not the drag was valid.
        /// </summary>
        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);
            this.HasValidDrop = false;
        }

        /// <summary>
        /// Marks the drop handled once every item accepts a value field, even if the data holds no
        /// MultiValue list. Only the first entry is assigned: dropping [MV1, MV2] onto three
        /// parameters gives all three MV1.
        /// </summary>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            if (ValuesTyped?.All(x => x.CanAssignValueField()) == true)
            {
                e.Handled = true;

                if (e.Data.GetDataPresent(typeof(List<MultiValue>)))
                {
                    var mvList = e.Data.GetData(typeof(List<MultiValue>)) as List<MultiValue>;
                    if (mvList != null && mvList.Count > 0)
                    {
                        this.ValuesTyped.ForEach(x => x.AssignValueField(mvList.First()));
                        this.HasValidDrop = false;
                    }
                }
            }

            base.OnPreviewDrop(e);
        }

        /// <summary>
        /// Checks if the data can be dropped on the control
        /// </summary>
        /// <param name="data">The data to check</param>
        /// <returns><c>true</c> if the drop is valid else <c>false</c></returns>
        private bool CanDrop(IDataObject data)
        {
            // The data must come from the current application and carry the List of MultiValue
            // format, and every item must allow assignment. With Values null the comparison with
            // true yields false.
            if (DragDropUtils.IsFromCurrentApplication(data) && data.GetDataPresent(typeof(List<MultiValue>)))
            {
                return ValuesTyped?.All(x => x.CanAssignValueField()) == true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Updates the control when the value pointer changes
        /// </summary>
        private void ValuePointerChanged()
        {
            // The filter is evaluated once into a list, so the loop and the comparisons with the
            // first entry see the same items.
            var values = this.ValuesTyped?.ToList();

            // With nothing to compare, every "same" flag is true and no pointer view model exists,
            // so nothing is shown as mixed.
            if (this.Values == null || values == null || values.Count == 0)
            {
                this.HasValuePointer = false;
                this.HasSameValue = true;
                this.HasSameValueField = true;
                this.HasSameValuePointer = true;
                this.ValuePointerVM = null;
            }
            else
            {
                var firstEntry = values[0];
                var hasValuePointer = false;
                var sameValueField = true;
                var samePointer = true;
                var sameValue = true;

                // Every item is compared with the first. Example: A and B both point into field F
                // through different pointers and have equal values; this gives hasValuePointer,
                // sameValueField and sameValue true, and samePointer is true only if IsSamePointer
                // holds. If the first item has no pointer, samePointer ends up false.
                foreach (var item in values)
                {
                    hasValuePointer |= item.ValuePointer != null;
                    sameValueField &= item.ValuePointer?.ValueField == firstEntry.ValuePointer?.ValueField;
                    samePointer &= item.ValuePointer != null && item.ValuePointer.IsSamePointer(firstEntry.ValuePointer);
                    // NaN never equals NaN, so two unset values would otherwise count as
                    // different.
                    sameValue &= item.Value == firstEntry.Value || (double.IsNaN(item.Value) && double.IsNaN(firstEntry.Value));
                }

                this.HasValuePointer = hasValuePointer;
                this.HasSameValue = sameValue;
                this.HasSameValueField = sameValueField;
                this.HasSameValuePointer = samePointer;
                // Assigning through the property disposes the previous pointer view model; the new
                // one is built from the first item's pointer only.
                this.ValuePointerVM = ValuePointer.ValuePointerVMFactory.Create(firstEntry.ValuePointer);
            }

            this.NotifyPropertyChanged(nameof(ValuePointerVM));
        }

        private void OnEditCommand()
        {
            // If any item has a pointer and all fields are equal, with null equal to null, every
            // item must have a pointer. That makes the first item's ValueField safe to read below.
            if (this.HasValuePointer && this.HasSameValueField)
            {
                MultiValuePointer pointer = null;
                // The shared pointer is passed only when all items use the same pointer; otherwise
                // Edit receives null together with the field and all the items.
                if (this.HasSameValuePointer)
                {
                    pointer = this.ValuesTyped.First().ValuePointer;
                }

                this.valuePointerVM.Edit(this.ValuesTyped.First().ValuePointer.ValueField, pointer, this.ValuesTyped);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this object has already been disposed
        /// </summary>
        private bool isDisposed = false;
        /// <summary>
        /// Disposes this object
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }
        /// <summary>
        /// Performes the actual clean up job
        /// </summary>
        /// <param name="isDisposing">A value indicating whether the method is called from <see cref="Dispose()"/></param>
        protected virtual void Dispose(bool isDisposing)
        {
            // The guard makes repeated Unloaded events harmless. Each step below is reversed by
            // the Loaded handler.
            if (!this.isDisposed)
            {
                // Unregister handlers
                if (Values != null)
                {
                    Values.Where(x => x is ParameterValuePropertyVM).ForEach(x => ((ParameterValuePropertyVM)x).PropertyChanged -= this.Value_PropertyChanged);
                }

                // Saved before clearing, so the next Loaded can restore the control's appearance.
                this.styleBeforeDispose = this.Style;
                this.Style = null;
                this.EditCommand = null;
                this.NotifyPropertyChanged(nameof(EditCommand));

                // Goes through the setter, which disposes the current pointer view model.
                this.ValuePointerVM = null;

                this.isDisposed = true;
            }
        
        }
    }
}
