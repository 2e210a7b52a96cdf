/*
 * Hosts the value-mapping widget as a dock tool. Whenever the active document changes, it replaces
 * the widget's view model with one bound to the site planner project's value map, or to no map
 * when the active document is not a site planner. Loaded must run before document changes are
 * observed, and Dispose removes that subscription. Until the first change after Loaded, the widget
 * has no value map.
 */
using System.Windows.Controls;
using ParameterStructure.SitePlanner;
using ParameterStructure.SitePlanner.ValueMapping;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN;

namespace SitePlanner.ValueMapping
{
    /// <summary>
    /// ViewModel for <see cref="ValueMappingTool"></see>
    /// </summary>
    [ContextRibbonGroup(false)]
    public class ValueMappingToolVM : BaseDockWidgetVM
    {
        private ValueMappingWidgetVM valueMappingWidgetVM;
        public ValueMappingWidgetVM ValueMappingWidgetVM
        {
            get => valueMappingWidgetVM;
            set
            {
                // The equality check keeps PropertyChanged from firing when the same instance is
                // assigned again.
                if (valueMappingWidgetVM != value)
                {
                    valueMappingWidgetVM = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool isActiveSitePlannerDocument;
        public bool IsActiveSitePlannerDocument
        {
            get => isActiveSitePlannerDocument;
            set
            {
                if (isActiveSitePlannerDocument != value)
                {
                    isActiveSitePlannerDocument = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public ValueMappingToolVM(IServicesProvider servicesProvider) : base(nameof(ValueMappingToolVM), servicesProvider)
        {
            this.Title = Lang.SP_VALUE_MAPPING_TOOL_TITLE;

            // Names the dock pane in which the tool prefers to appear.
            this.PreferredPane = "PART_BottomToolPane";

            // Starts with a widget that has no value map, so its commands do nothing until a site
            // planner document becomes active.
            ValueMappingWidgetVM = new ValueMappingWidgetVM(servicesProvider, null);
        }

        #region dispose
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                // Guarded by IsDisposed so the handler is detached only on the first disposal,
                // before the base class disposes.
                ServiceProvider.GetService<IAnchorablesService>().ActiveDocumentChanged -= ValueMappingToolVM_ActiveDocumentChanged;
            }

            base.Dispose(disposing);
        }
        #endregion
        public void Loaded()
        {
            // The subscription is made here rather than in the constructor, so the widget stays
            // unbound until this has run and the active document changes.
            ServiceProvider.GetService<IAnchorablesService>().ActiveDocumentChanged += ValueMappingToolVM_ActiveDocumentChanged;
        }

        #region event handlers
        private void ValueMappingToolVM_ActiveDocumentChanged(object sender, BaseDockWidgetVM doc)
        {
            if (doc is SitePlannerVM sitePlanner)
            {
                // Each switch builds a new widget view model, so the selection it shows comes from
                // the index stored in the value map.
                ValueMappingWidgetVM = new ValueMappingWidgetVM(this.ServiceProvider, sitePlanner.SitePlannerProject.ValueMap);
                IsActiveSitePlannerDocument = true;
            }
            else
            {
                ValueMappingWidgetVM = new ValueMappingWidgetVM(this.ServiceProvider, null);
                IsActiveSitePlannerDocument = false;
            }
        }
        #endregion
    }
}
