/*
 * Shows one selected component and lets the user replace it through a picking dialog.
 * SelectedComponent is the only stored value. ComponentName and HasComponent are computed from it,
 * and its change callback raises PropertyChanged for both so that bindings to them refresh.
 * PickCommand reads ServicesProvider and asks its IComponentSelectionService to pick a component,
 * passing no filters, the current component as the preselection and the containing window. It
 * writes any non-null result back into SelectedComponent.
 */
using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.Components.Components;
using ParameterStructure.Component;
using SIMULTAN.UI.Controls.Behaviours;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.ComponentSelection
{
    public class ComponentSelectionControl : Control, INotifyPropertyChanged, IDragCommandSource
    {
        #region Properties

        public ParameterStructure.Component.Component SelectedComponent
        {
            get { return (ParameterStructure.Component.Component)GetValue(SelectedComponentProperty); }
            set { SetValue(SelectedComponentProperty, value); }
        }

        public static readonly DependencyProperty SelectedComponentProperty =
            DependencyProperty.Register("SelectedComponent", typeof(ParameterStructure.Component.Component), typeof(ComponentSelectionControl), new PropertyMetadata(SelectedComponent_Changed));

        /// <summary>
        /// ComponentName and HasComponent are plain properties with no change tracking of their
        /// own. Without these notifications, bindings to them would keep showing the previous
        /// component.
        /// </summary>
        private static void SelectedComponent_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComponentSelectionControl csc = (ComponentSelectionControl)d;
            csc.NotifyPropertyChanged(nameof(csc.ComponentName));
            csc.NotifyPropertyChanged(nameof(csc.HasComponent));
        }


        public IServicesProvider ServicesProvider
        {
            get { return (IServicesProvider)GetValue(ServicesProviderProperty); }
            set { SetValue(ServicesProviderProperty, value); }
        }

        public static readonly DependencyProperty ServicesProviderProperty =
            DependencyProperty.Register("ServicesProvider", typeof(IServicesProvider), typeof(ComponentSelectionControl));



        public string ComponentName
        {
            get
            {
                // With no component selected the name is an empty string, not null.
                if (SelectedComponent != null)
                    return SelectedComponent.Name;

                return string.Empty;
            }
        }

        public bool HasComponent => SelectedComponent != null;

        #endregion

        #region Command

        public ICommand PickCommand { get; }
        /// <summary>
        /// Always null, so this control supplies no command for starting a drag.
        /// </summary>
        public ICommand StartDragCommand => null;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        /// <summary>
        /// Creates a new ComponentSelectionControl
        /// </summary>
        public ComponentSelectionControl()
        {
            this.PickCommand = new LCommand((x) => { this.OnPickCommand(); });
        }

        private void OnPickCommand()
        {
            // Without a services provider there is no selection service to ask, so picking does
            // nothing.
            if (this.ServicesProvider == null)
                return;

            var containingWindow = Window.GetWindow(this);

            var newValue = this.ServicesProvider.GetService<IComponentSelectionService>().SelectComponent(null, this.SelectedComponent, containingWindow);
            // A null result leaves the current selection unchanged instead of clearing it.
            if (newValue != null)
                this.SelectedComponent = newValue;
        }

    }
}
