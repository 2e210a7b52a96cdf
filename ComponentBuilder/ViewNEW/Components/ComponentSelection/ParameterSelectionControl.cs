/*
 * Shows one selected parameter together with its component name, value field and propagation. The
 * user can change it by dropping a single parameter onto the control or through a picking dialog.
 * SelectedParameter is the only stored value; the other read-only properties derive from it and
 * are refreshed through PropertyChanged whenever it changes. The drag handlers accept only a
 * List<Parameter> with exactly one element and set HasValidDrop while such data hovers. A left
 * click or a left double click, chosen by EditMode, runs PickCommand, which calls the
 * IComponentSelectionService with the optional Filter and stores any non-null result.
 */
using ComponentBuilder.ViewNEW.Components;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Values;
using SIMULTAN.UI.Controls.Behaviours;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.ComponentSelection
{
    public class ParameterSelectionControl : Control, INotifyPropertyChanged, IDragCommandSource
    {
        #region Properties

        public Parameter SelectedParameter
        {
            get { return (Parameter)GetValue(SelectedParameterProperty); }
            set { SetValue(SelectedParameterProperty, value); }
        }

        public static readonly DependencyProperty SelectedParameterProperty =
            DependencyProperty.Register("SelectedParameter", typeof(Parameter), typeof(ParameterSelectionControl), new PropertyMetadata(SelectedParameter_Changed));

        /// <summary>
        /// All five derived properties read SelectedParameter, so each must be announced here. A
        /// new derived property needs its own line here, or bindings to it go stale.
        /// </summary>
        private static void SelectedParameter_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParameterSelectionControl psc = (ParameterSelectionControl)d;
            psc.NotifyPropertyChanged(nameof(psc.ComponentName));
            psc.NotifyPropertyChanged(nameof(psc.HasParameter));
            psc.NotifyPropertyChanged(nameof(psc.ParameterName));
            psc.NotifyPropertyChanged(nameof(psc.MultiValueSource));
            psc.NotifyPropertyChanged(nameof(psc.Propagation));
        }


        public IServicesProvider ServicesProvider
        {
            get { return (IServicesProvider)GetValue(ServicesProviderProperty); }
            set { SetValue(ServicesProviderProperty, value); }
        }

        public static readonly DependencyProperty ServicesProviderProperty =
            DependencyProperty.Register("ServicesProvider", typeof(IServicesProvider), typeof(ParameterSelectionControl));


        public IFilter<Parameter> Filter
        {
            get { return (IFilter<Parameter>)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof(IFilter<Parameter>), typeof(ParameterSelectionControl), new PropertyMetadata(null));


        /// <summary>
        /// Set to true by drag enter and drag over when the data is acceptable. It is set back to
        /// false only by drag leave and by a successful drop.
        /// </summary>
        public Boolean HasValidDrop
        {
            get { return (Boolean)GetValue(HasValidDropProperty); }
            set { SetValue(HasValidDropProperty, value); }
        }

        public static readonly DependencyProperty HasValidDropProperty =
            DependencyProperty.Register("HasValidDrop", typeof(Boolean), typeof(ParameterSelectionControl), new PropertyMetadata(false));


        /// <summary>
        /// Chooses which mouse gesture opens the picker; the default is a single left click.
        /// </summary>
        public SelectionControlEditMode EditMode
        {
            get { return (SelectionControlEditMode)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        public static readonly DependencyProperty EditModeProperty =
            DependencyProperty.Register("EditMode", typeof(SelectionControlEditMode), typeof(ParameterSelectionControl), new PropertyMetadata(SelectionControlEditMode.LeftClick));


        public string ComponentName
        {
            get
            {
                if (this.SelectedParameter != null)
                    return this.SelectedParameter.Component.Name;

                return string.Empty;
            }
        }

        public bool HasParameter => this.SelectedParameter != null;

        public MultiValue MultiValueSource
        {
            get
            {
                // Null both when nothing is selected and when the parameter has no
                // MultiValuePointer.
                if (this.HasParameter)
                    return this.SelectedParameter.MultiValuePointer?.ValueField;

                return null;
            }
        }

        public InfoFlow Propagation
        {
            get
            {
                // With no parameter selected, the value falls back to InfoFlow.Input.
                if (this.HasParameter)
                    return this.SelectedParameter.Propagation;
                else
                    return InfoFlow.Input;
            }
        }

        public string ParameterName
        {
            get
            {
                if (this.SelectedParameter != null)
                    return this.SelectedParameter.Name;

                return string.Empty;
            }
        }
        #endregion

        #region Command

        public ICommand PickCommand { get; }
        public ICommand StartDragCommand => null;

        #endregion


        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion



        public ParameterSelectionControl()
        {
            // Without AllowDrop, WPF raises no drag events on this control, so the drop handlers
            // below would never run.
            this.AllowDrop = true;
            this.PickCommand = new LCommand((x) => { this.OnPickCommand(); });
        }

        /// <summary>
        /// Accepts exactly one parameter. A list of two, for example, is rejected, because the
        /// control holds only a single selection.
        /// </summary>
        private bool CanDrop(IDataObject data)
        {
            return (data.GetDataPresent(typeof(List<Parameter>))
                    && ((List<Parameter>)data.GetData(typeof(List<Parameter>))).Count == 1);
        }


        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            // Effects start at None so that unacceptable data is refused. Only acceptable data
            // sets Handled, which leaves other drags to the rest of the event route.
            e.Effects = DragDropEffects.None;
            if (CanDrop(e.Data))
            {
                e.Effects = DragDropEffects.Move | DragDropEffects.Link;
                this.HasValidDrop = true;
                e.Handled = true;
            }

            base.OnPreviewDragEnter(e);
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            // DragOver is raised repeatedly while the drag moves, and each event carries its own
            // Effects, so the same check runs again here.
            e.Effects = DragDropEffects.None;
            if (CanDrop(e.Data))
            {
                e.Effects = DragDropEffects.Move | DragDropEffects.Link;
                this.HasValidDrop = true;
                e.Handled = true;
            }

            base.OnPreviewDragOver(e);
        }

        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);
            this.HasValidDrop = false;
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            // The drop is marked handled even when the data is rejected. Only a one-element list
            // changes the selection.
            e.Handled = true;
            if (e.Data.GetDataPresent(typeof(List<Parameter>)))
            {
                List<Parameter> data = e.Data.GetData(typeof(List<Parameter>)) as List<Parameter>;
                if (data != null && data.Count == 1)
                {
                    this.SelectedParameter = data.First();
                    this.HasValidDrop = false;
                }
            }

            base.OnPreviewDrop(e);
        }

        /// <summary>
        /// In LeftClick mode, a single release of the left button is enough to open the picker.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this.EditMode == SelectionControlEditMode.LeftClick)
                this.PickCommand.Execute(null);

            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // The button check limits this to the left button, because OnMouseDoubleClick is also
            // raised for other buttons.
            if (this.EditMode == SelectionControlEditMode.LeftDoubleClick && e.ChangedButton == MouseButton.Left)
                this.PickCommand.Execute(null);

            base.OnMouseDoubleClick(e);
        }


        private void OnPickCommand()
        {
            if (this.ServicesProvider == null)
                return;

            var containingWindow = Window.GetWindow(this);
            // filters stays null when no Filter is set, so the service receives null rather than
            // an empty list.
            List<IFilter<Parameter>> filters = null;
            if (this.Filter != null)
                filters = new List<IFilter<Parameter>>() { this.Filter };

            var newValue = this.ServicesProvider.GetService<IComponentSelectionService>().SelectParameter(filters, this.SelectedParameter, containingWindow);
            // A null result keeps the current parameter instead of clearing it.
            if (newValue != null)
                this.SelectedParameter = newValue;
        }
    }
}
