using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Component = ParameterStructure.Component.Component;

namespace ComponentBuilder.ViewNEW.ExcelTools.Debugging
{
    /// <summary>
    /// Interaction logic for ExcelRuleDebuggingWindow.xaml
    /// </summary>
    public partial class ExcelRuleDebuggingWindow : DTWindow, INotifyPropertyChanged
    {
        #region PROPERTIES FOR UI

        /// <summary>
        /// Backing field for <see cref="ExecutionCount"/>
        /// </summary>
        private int executionCount = 1;

        /// <summary>
        /// Specifies how often to execute the mapping step for debugging
        /// </summary>
        public int ExecutionCount
        {
            get { return executionCount; }
            set
            {
                // Setting the same count again does nothing; any new count reruns the mapping at
                // once through UpdateUI.
                if (this.executionCount != value)
                {
                    this.executionCount = value;
                    UpdateUI();
                    this.NotifyPropertyChanged("ExecutionCount");
                }
            }
        }

        /// <summary>
        /// Backing field for <see cref="TraceToDisplay"/>
        /// </summary>
        private ExcelMappingTrace trace_to_display;
        /// <summary>
        /// Trace that is currently displayed
        /// </summary>
        public ExcelMappingTrace TraceToDisplay
        {
            get { return this.trace_to_display; }
            set
            {
                // A null trace shows an empty list, so rows from an earlier run are cleared rather
                // than left on screen.
                this.trace_to_display = value;
                if (this.trace_to_display != null)
                {
                    lv_trace.ItemsSource = trace_to_display.Trace;
                }
                else
                {
                    lv_trace.ItemsSource = new List<ExcelMappingTraceStep>();
                }
            }
        }

        /// <summary>
        /// The rule that is currently being debugged
        /// </summary>
        public ExcelMappingNode SelectedRule { get; }

        /// <summary>
        /// The component for which the debugged rule was executed
        /// </summary>
        public Component SelectedComponent { get; }

        /// <summary>
        /// The excel tool that owns the <see cref="SelectedRule"/>
        /// </summary>
        public ExcelTool Tool { get; }

        /// <summary>
        /// Command that refreshes the displayed trace
        /// </summary>
        public ICommand RefreshCommand { get; }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies that the property with the specified name has changed
        /// </summary>
        /// <param name="prop">The name of the changed property</param>
        protected void NotifyPropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        #endregion
        #region LIFECYCLE

        /// <summary>
        /// Creates a new <see cref="ExcelRuleDebuggingWindow"/>
        /// </summary>
        /// <param name="tool">The excel tool that owns the <paramref name="rule"/></param>
        /// <param name="rule">The rule to debug</param>
        /// <param name="component">The component for which to debug</param>
        public ExcelRuleDebuggingWindow(ExcelTool tool, ExcelMappingNode rule, Component component)
        {
            this.Tool = tool;
            this.SelectedRule = rule;
            this.SelectedComponent = component;

            // Created before InitializeComponent so that bindings to it resolve on the first
            // layout.
            this.RefreshCommand = new LCommand((x) => { UpdateUI(); });

            InitializeComponent();
            // btn_CC only exists after InitializeComponent, so its command is set here.
            this.btn_CC.Command = new LCommand((x) => { OnCopyToClipboard(); });
            this.DataContext = this;
            // This has to come after InitializeComponent because setting TraceToDisplay writes to
            // lv_trace.
            UpdateUI();
        }

        #endregion
        #region UI LOGIC

        /// <summary>
        /// Copies the currently displayed trace as a string to the clipboard
        /// </summary>
        private void OnCopyToClipboard()
        {
            // With no trace there is nothing to copy, and the clipboard keeps its old content.
            if (this.TraceToDisplay == null) return;
            var sb = new StringBuilder();
            foreach (var item in TraceToDisplay.Trace)
            {
                // Indent is three spaces per step for TraversalLevel + 2 steps, plus one space.
                // The rule name is padded to 50 - 2 * (TraversalLevel + 2). Level 0 gives 7
                // leading spaces and a 46-wide name; level 1 gives 10 and 44. Repeat and Aggregate
                // need TraversalLevel + 2 ≥ 1, and PadRight needs a width ≥ 0, which holds only up
                // to level 23.
                string msg = Enumerable.Repeat("   ", item.TraversalLevel + 2).Aggregate((x, y) => x + y) + " " + item.RuleName.PadRight(50 - 2 * (item.TraversalLevel + 2));
                if (item.IsRecursionStart)
                {
                    // Every marker, including the blank one, is 12 characters wide, so the element
                    // column stays aligned.
                    if (item.IsRecursionInRules) msg += " R------>>> ";
                    else msg += " C--->>     ";
                }
                else if (item.IsRecursionEnd)
                {
                    if (item.IsRecursionInRules) msg += " <<<------R ";
                    else msg += " <<---C     ";
                }
                else
                {
                    msg += "            ";
                }

                if (item.IsElementInvolved)
                {
                    // Element names are padded to 100 characters but not cut off. Longer names
                    // push the info column to the right.
                    msg += $"{item.ElementName.PadRight(100)}";
                }
                else
                {
                    msg += Enumerable.Repeat(" ", 100).Aggregate((x, y) => x + y);
                }
                msg += $" {item.TraversedElementInfo}";

                sb.AppendLine(msg);
            }

            Clipboard.SetText(sb.ToString());
        }

        /// <summary>
        /// Updates the UI
        /// </summary>
        private void UpdateUI()
        {
            if (SelectedComponent != null && SelectedRule != null && Tool != null)
            {
                // The same component and rule pair is queued ExecutionCount times, so a count of 0
                // maps nothing and a negative count throws. The trace of the whole batch replaces
                // the one shown before. If the tool, the rule or the component is null, the
                // current trace stays.
                var toMap = Enumerable.Repeat(new KeyValuePair<Component, ExcelMappingNode>(SelectedComponent, SelectedRule), ExecutionCount).ToList();
                Tool.MapToInput(toMap, out var trace);
                this.TraceToDisplay = trace;
            }
        }
        #endregion
    }
}
