using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using SIMULTAN;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Component = ParameterStructure.Component.Component;

namespace ComponentBuilder.ViewNEW.ExcelTools.Preview
{
    /// <summary>
    /// The ViewModel of the <see cref="ExcelToolPreviewWindow"/>
    /// </summary>
    public class ExcelToolPreviewWindowVM : ServiceProviderVM
    {
        private ExcelTool tool;
        private Component selectedComponent;
        private ExcelMappingNode selectedRule;
        private List<DataToExcelMapping> previewData;

        /// <summary>
        /// A reference to the selected component
        /// </summary>
        public Component SelectedComponent
        {
            get => selectedComponent;
            set
            {
                if (selectedComponent != value)
                {
                    selectedComponent = value;
                    NotifyPropertyChanged(nameof(SelectedComponent));
                    UpdatePreview();
                }
            }
        }
        /// <summary>
        /// A reference to the selected rule
        /// </summary>
        public ExcelMappingNode SelectedRule
        {
            get => selectedRule;
            set
            {
                if (selectedRule != value)
                {
                    // Handlers are removed from the old rule before the switch. This stops a
                    // replaced rule from still triggering updates and from keeping this ViewModel
                    // alive.
                    if (selectedRule != null)
                    {
                        selectedRule.PropertyChanged -= SelectedRule_PropertyChanged;
                        selectedRule.PatternsToMatchInProperty.CollectionChanged -= PatternsToMatchInProperty_CollectionChanged;
                        selectedRule.Properties.CollectionChanged -= PatternsToMatchInProperty_CollectionChanged;
                    }

                    selectedRule = value;

                    if (selectedRule != null)
                    {
                        selectedRule.PropertyChanged += SelectedRule_PropertyChanged;
                        selectedRule.PatternsToMatchInProperty.CollectionChanged += PatternsToMatchInProperty_CollectionChanged;
                        selectedRule.Properties.CollectionChanged += PatternsToMatchInProperty_CollectionChanged;
                    }
                    NotifyPropertyChanged(nameof(SelectedRule));
                    UpdatePreview();
                }
            }
        }
        /// <summary>
        /// The preview data for the currently selected rule 
        /// </summary>
        public List<DataToExcelMapping> PreviewData
        {
            get => previewData;
            private set { previewData = value; NotifyPropertyChanged(nameof(PreviewData)); }
        }
        /// <summary>
        /// The current number of executions in the rule
        /// <para>Paramater <b>n</b> of the rule</para>
        /// </summary>
        public int ExecutionCount
        {
            get => executionCount;
            set
            {
                // Values below 1 are clamped to 1. For example, 0 or -3 becomes 1, so the preview
                // always runs the rule at least once.
                int corrected = Math.Max(1, value);
                if (executionCount != corrected)
                {
                    executionCount = corrected;
                    NotifyPropertyChanged(nameof(ExecutionCount));
                    UpdatePreview();
                }
            }
        }

        /// <summary>
        /// Updates the preview
        /// </summary>
        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Selects a new component for the preview
        /// </summary>
        public ICommand SelectComponentCommand { get; }

        private int executionCount = 1;


        /// <summary>
        /// Creates a new instance of the <see cref="ExcelToolPreviewWindowVM"/>
        /// </summary>
        /// <param name="tool">The tool to display the details and preview for</param>
        /// <param name="serviceProvider">The service provider to pull services from</param>
        public ExcelToolPreviewWindowVM(ExcelTool tool, IServicesProvider serviceProvider) : base(serviceProvider)
        {
            this.tool = tool;

            RefreshCommand = new LCommand(x => UpdatePreview());
            SelectComponentCommand = new LCommand(x => OnSelectComponentCommand());
        }

        private void PatternsToMatchInProperty_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdatePreview();
        }

        private void SelectedRule_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdatePreview();
        }

        /// <summary>
        /// Selects a new component for the preview
        /// </summary>
        private void OnSelectComponentCommand()
        {
            var result = ServiceProvider.GetService<IComponentSelectionService>().SelectComponent(null, null);
            if (result != null)
                SelectedComponent = result;
        }

        /// <summary>
        /// Update the preview for the current <see cref="SelectedComponent"/> and <see cref="SelectedRule"/>
        /// </summary>
        private void UpdatePreview()
        {
            if (SelectedRule != null && SelectedComponent != null)
            {
                // The same component-and-rule pair is repeated n times, which simulates n
                // executions of the rule. For example, ExecutionCount 3 produces three identical
                // entries.
                var executions = Enumerable.Repeat(
                    new KeyValuePair<Component, ExcelMappingNode>(SelectedComponent, SelectedRule),
                    ExecutionCount).ToList();

                // The out result from MapToInput is discarded, so the preview shows only the
                // mapped data.
                this.PreviewData = tool.MapToInput(executions, out _);
            }
            else
                this.PreviewData = null;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Setting SelectedRule to null goes through the setter, which removes the handlers
            // from the rule.
            if (!IsDisposed && SelectedRule != null)
                SelectedRule = null;

            base.Dispose(disposing);
        }
    }
}
