/*
 * Lists the calculations of a bound component, runs the selected one or all of them with one
 * shared random generator and the value field factory, and reports the result in a message line.
 * Failed runs are listed by name and error message. For the selected calculation it also opens the
 * editor, a help window and a step viewer. The step viewer needs a prior run, because it shows the
 * steps that run stored.
 */
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Values;
using SIMULTAN.UI.Controls.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    /// <summary>
    /// Runs the calculations of a component (those made multi value in their editor on their value fields) and shows the
    /// intermediate steps of the last run
    /// </summary>
    public partial class VectorCalcWindow : DTWindow
    {
        private Component boundComponent;
        /// <summary>
        /// The component whose calculations are shown
        /// </summary>
        public Component BoundComponent
        {
            get => this.boundComponent;
            set
            {
                // Setting null clears both the name and the list. A component with no calculations
                // leaves nothing selected.
                this.boundComponent = value;
                this.PART_ComponentName.Text = value?.Name;
                this.PART_Calculations.ItemsSource = value?.ContainedCalculations;
                if (value != null && value.ContainedCalculations.Count > 0)
                    this.PART_Calculations.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The value field manager. Receives the value fields created for matrix results
        /// </summary>
        public MultiValueFactory MVFactory { get; set; }

        /// <summary>
        /// One generator for the window's lifetime, handed to every Calculate call in Run.
        /// </summary>
        private readonly Random random = new Random();

        /// <summary>
        /// Creates a new window
        /// </summary>
        public VectorCalcWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when nothing is selected or the selected item is not a Calculation.
        /// </summary>
        private Calculation SelectedCalculation => this.PART_Calculations.SelectedItem as Calculation;

        private void Calculate_Click(object sender, RoutedEventArgs e)
        {
            var calculation = this.SelectedCalculation;
            if (calculation != null)
                this.Run(new List<Calculation> { calculation });
        }

        private void CalculateAll_Click(object sender, RoutedEventArgs e)
        {
            if (this.boundComponent != null)
                this.Run(this.boundComponent.ContainedCalculations.ToList());
        }

        private void Run(List<Calculation> calculations)
        {
            var failed = new List<string>();
            // Every calculation runs even after an earlier one fails. Each failure adds one line
            // of the form "name: message".
            foreach (var calculation in calculations)
            {
                if (!calculation.Calculate(this.random, this.MVFactory))
                    failed.Add(string.Format("{0}: {1}", calculation.Name, calculation.ErrorMessage));
            }

            // Example: three calculations that all succeed give "3 calculation(s) done". If any
            // fails, only the failure lines are shown.
            this.PART_Message.Text = failed.Count == 0
                ? string.Format("{0} calculation(s) done", calculations.Count)
                : string.Join(Environment.NewLine, failed);
            // The ItemsSource is not re-set, so the items are redrawn here to show what the run
            // changed.
            this.PART_Calculations.Items.Refresh();
        }

        private void Debug_Click(object sender, RoutedEventArgs e)
        {
            var calculation = this.SelectedCalculation;
            // Steps are null until the calculation has been run, so debugging is refused with a
            // hint instead.
            if (calculation == null || calculation.LastCalculationSteps == null)
            {
                this.PART_Message.Text = "No steps: run the calculation first";
                return;
            }

            var debugWindow = new VectorCalcDebugWindow() { Owner = this };
            debugWindow.CalcSeq = calculation.LastCalculationSteps;
            debugWindow.Show();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            var calculation = this.SelectedCalculation;
            if (calculation != null)
                using (var vm = new MultiValueCalculationWindowVM(calculation))
                    new MultiValueCalculationWindow(vm) { Owner = this }.ShowDialog();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // Modeless and owned by this window, so the help stays open beside it without blocking
            // it.
            new MultiValueCalculationHelpWindow() { Owner = this }.Show();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
