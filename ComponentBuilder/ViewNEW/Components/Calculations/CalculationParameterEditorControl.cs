using SIMULTAN.UI.Utils;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    /// <summary>
    /// A control containing a <see cref="BaseCalculationParameterPropertyVM"/>
    /// </summary>
    public class CalculationParameterEditorControl : Control
    {
        /// <summary>
        /// Property to set the <see cref="BaseCalculationParameterPropertyVM"/>
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValueProperty = System.Windows.DependencyProperty.Register(
            "Value",
            typeof(object),
            typeof(CalculationParameterEditorControl));

        /// <summary>
        /// Gets the <see cref="BaseCalculationParameterPropertyVM"/> displayed by this control
        /// </summary>
        public object Value
        {
            get => this.GetValue(ValueProperty);
            set => this.SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Gets the <see cref="Value"/> as <see cref="BaseCalculationParameterPropertyVM"/>, or null if the value is not a viewmodel
        /// </summary>
        private BaseCalculationParameterPropertyVM ValueTyped => Value as BaseCalculationParameterPropertyVM;


        /// <summary>
        /// A dependency property indicating whether the control can currently accept a dragged element (may only be true during mouse drag)
        /// </summary>
        public static readonly System.Windows.DependencyProperty HasValidDropProperty = System.Windows.DependencyProperty.Register(
            "HasValidDrop",
            typeof(bool),
            typeof(CalculationParameterEditorControl),
            new System.Windows.PropertyMetadata(false));

        /// <summary>
        /// Gets whether the control can currently accept a dragged element (may only be true during mouse drag)
        /// </summary>
        public bool HasValidDrop
        {
            get => (bool)this.GetValue(HasValidDropProperty);
            set => this.SetValue(HasValidDropProperty, value);
        }

        /// <summary>
        /// The dropmessage property that is shown in the control when a drop is available
        /// </summary>
        public static readonly System.Windows.DependencyProperty DropMessageProperty = System.Windows.DependencyProperty.Register(
            "DropMessage",
            typeof(string),
            typeof(CalculationParameterEditorControl),
            new System.Windows.PropertyMetadata(null, DropMessage_Changed));
        /// <summary>
        /// Called if the <see cref="DropMessageProperty"/> was changed. Sets HasDropMessage to true or false, if the new dropmessage is null or not.
        /// </summary>
        /// <param name="d">The object where the event is triggered</param>
        /// <param name="e">The event args</param>
        private static void DropMessage_Changed(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((CalculationParameterEditorControl)d).HasDropMessage = (e.NewValue != null);
        }
        /// <summary>
        /// Gets or sets the dropmessage property that is shown in the control when a drop is available
        /// </summary>
        public string DropMessage
        {
            get => (string)this.GetValue(DropMessageProperty);
            set => this.SetValue(DropMessageProperty, value);
        }
        /// <summary>
        /// A dependency property to indicate whether a drop message should be displayed
        /// </summary>
        public static readonly System.Windows.DependencyProperty HasDropMessageProperty = System.Windows.DependencyProperty.Register(
            "HasDropMessage",
            typeof(bool),
            typeof(CalculationParameterEditorControl),
            new System.Windows.PropertyMetadata(false));
        /// <summary>
        /// Gets or sets whether a drop message should be displayed
        /// </summary>
        public bool HasDropMessage
        {
            get => (bool)this.GetValue(HasDropMessageProperty);
            set => this.SetValue(HasDropMessageProperty, value);
        }

        /// <summary>
        /// Dependency property to indicate whether this control is read only.
        /// If this control is read only, no drag-drop changes can be made, and the delete command is disabled
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsReadOnlyProperty = System.Windows.DependencyProperty.Register(
            "IsReadOnly",
            typeof(bool),
            typeof(CalculationParameterEditorControl),
            new System.Windows.PropertyMetadata(false));
        /// <summary>
        /// Gets or sets whether this control is read only.
        /// If this control is read only, no drag-drop changes can be made, and the delete command is disabled
        /// </summary>
        public bool IsReadOnly
        {
            get => (bool)this.GetValue(IsReadOnlyProperty);
            set => this.SetValue(IsReadOnlyProperty, value);
        }

        /// <inheritdoc/>
        protected override void OnDragEnter(System.Windows.DragEventArgs e)
        {
            e.Handled = true;

            if (!IsReadOnly)
            {
                var canDrop = CanDrop(e.Data);
                if (canDrop.CanDrop)
                {
                    DropMessage = canDrop.DropMessage;
                    e.Effects = canDrop.Effect;
                    HasValidDrop = true;
                }
                else
                {
                    HasValidDrop = false;
                }
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        /// <inheritdoc/>
        protected override void OnDragOver(System.Windows.DragEventArgs e)
        {
            e.Handled = true;

            if (!IsReadOnly)
            {
                var canDrop = CanDrop(e.Data);
                if (canDrop.CanDrop)
                {
                    DropMessage = canDrop.DropMessage;
                    e.Effects = canDrop.Effect;
                    HasValidDrop = true;
                }
                else
                {
                    HasValidDrop = false;
                }
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        /// <inheritdoc/>
        protected override void OnDragLeave(System.Windows.DragEventArgs e)
        {
            e.Handled = true;
            base.OnDragLeave(e);

            HasValidDrop = false;
            DropMessage = null;
        }

        /// <inheritdoc/>
        protected override void OnDrop(System.Windows.DragEventArgs e)
        {
            if (!IsReadOnly)
            {
                //Find the data
                var valueTyped = this.ValueTyped;

                if (valueTyped != null && e.Data.GetDataPresent(typeof(List<ParameterStructure.Parameter.Parameter>)))
                {
                    var data = (List<ParameterStructure.Parameter.Parameter>)e.Data.GetData(typeof(List<ParameterStructure.Parameter.Parameter>));

                    //Check whether the drag can be accepted
                    if (data.Count == 1 && e.Effects.HasFlag(System.Windows.DragDropEffects.Link) && valueTyped.CanAssignParameter(data[0], out string message))
                    {
                        //Perform the drop
                        valueTyped.AssignParameter(data[0]);
                    }
                }
            }

            HasValidDrop = false;
            DropMessage = null;
            base.OnDrop(e);
        }

        /// <summary>
        /// Checks whether the control generally accepts the data for a drop, and if yes, further checks whether the given parameter can be assigned
        /// </summary>
        /// <param name="data">The data to check</param>
        /// <returns>A tuple indicating whether a drop bar be performed and some details if yes (data dropons, draw effect, dropmessage), otherwise a tuple (false, None, null) is returned</returns>
        private (bool CanDrop, System.Windows.DragDropEffects Effect, string DropMessage) CanDrop(System.Windows.IDataObject data)
        {
            //Data drop requires the application name and the required data types
            if (DragDropUtils.IsFromCurrentApplication(data) && data.GetDataPresent(typeof(List<ParameterStructure.Parameter.Parameter>)))
            {
                var parameters = (List<ParameterStructure.Parameter.Parameter>)data.GetData(typeof(List<ParameterStructure.Parameter.Parameter>));

                string message = "";
                System.Windows.DragDropEffects effect;
                //Only allow drops of a single parameter
                if (parameters.Count == 1 && this.ValueTyped != null && this.ValueTyped.CanAssignParameter(parameters[0], out message))
                {
                    effect = System.Windows.DragDropEffects.Link;
                }
                else
                {
                    effect = System.Windows.DragDropEffects.None;
                }

                return (true, effect, message);
            }

            return (false, System.Windows.DragDropEffects.None, null);
        }
    }
}
