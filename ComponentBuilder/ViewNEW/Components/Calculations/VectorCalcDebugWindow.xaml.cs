/*
 * Shows a calculation sequence as a debug view: the left column gets one button per step, and
 * hovering a button fills the right column with that step's result values. Assigning CalcSeq
 * drives everything by resizing the window, clearing and rebuilding the grid layout, and then
 * creating the step buttons. The shared displayed_StepResult panel connects the two phases.
 * RefillGrid creates it, and the MouseEnter handler replaces its content on each hover.
 */
namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    using ParameterStructure.Parameter;
    using ParameterStructure.Values;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for VectorCalcDebugWindow.xaml
    /// </summary>
    public partial class VectorCalcDebugWindow : System.Windows.Window
    {
        //WINDOW 
        private double win_H_current = WIN_H_DEFAULT;
        private double win_W_current = WIN_W_DEFAULT;


        //RESOLUTION
        private const double CELL_H_DEFAULT = 30.0;
        /// <summary>
        /// The window never gets shorter than this height. It is also the exact height used when
        /// there is no grid, no sequence, or a single step.
        /// </summary>
        private const double WIN_H_DEFAULT = 200.0;
        private const double WIN_W_DEFAULT = 500.0;


        //DATA
        private MultiValueCalculationStep calc_seq;
        /// <summary>
        /// Setting the sequence rebuilds the whole view immediately, so no separate refresh call is
        /// needed.
        /// </summary>
        public MultiValueCalculationStep CalcSeq
        {
            get => this.calc_seq;

            internal set
            {
                this.calc_seq = value;

                this.UpdateGrid();
            }
        }



        public VectorCalcDebugWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters. The window is sized first, then the old rows, columns and children
        /// are removed, and only then are new buttons added to the fresh grid.
        /// </summary>
        private void UpdateGrid()
        {
            this.RecalculateWindowSize();
            this.ResetGrid();
            this.RefillGrid();
        }

        private void RecalculateWindowSize()
        {
            if (this.main_grid == null)
            {
                win_H_current = WIN_H_DEFAULT;
                win_W_current = WIN_W_DEFAULT;
            }
            else if(this.calc_seq == null)
            {
                win_H_current = WIN_H_DEFAULT;
                win_W_current = WIN_W_DEFAULT;
            }
            else if(this.calc_seq.GetNrContainedSteps() == 1)
            {
                win_H_current = WIN_H_DEFAULT;
                win_W_current = WIN_W_DEFAULT;
            }
            else
            {
                // The height adds 45 to one CELL_H_DEFAULT row per step and is then raised to the
                // default if needed. For example, 5 steps give 45 + 150 = 195, which becomes 200,
                // while 10 steps give 45 + 300 = 345.
                win_H_current = Math.Max(WIN_H_DEFAULT,45 + this.calc_seq.GetNrContainedSteps() * CELL_H_DEFAULT);
                win_W_current = WIN_W_DEFAULT;
            }

            // The sizes are applied in every branch, so calling this always resets any size the
            // user set by hand.
            this.Height = win_H_current;
            this.Width = win_W_current;
        }


        private void ResetGrid()
        {
            if(this.main_grid == null)
                return;

            // All children are removed as well as the definitions, which also drops the previous
            // result panel and step buttons.
            this.main_grid.Children.Clear();
            this.main_grid.ColumnDefinitions.Clear();
            this.main_grid.RowDefinitions.Clear();

            if(this.calc_seq == null)
                return;

            //non-Header rows   
            for(int i=0; i<this.calc_seq.GetNrContainedSteps(); i++)
            {
                RowDefinition rd = new RowDefinition();
                rd.Height = new GridLength(CELL_H_DEFAULT);

                this.main_grid.RowDefinitions.Add(rd);
            }
            //last row, fills the leftover space
            RowDefinition filler_rd = new RowDefinition();
            // This row has no explicit height, so it takes the default star size and absorbs
            // whatever vertical space the fixed 30-pixel rows leave.
            this.main_grid.RowDefinitions.Add(filler_rd);


            ColumnDefinition steps_cd = new ColumnDefinition();
            // The step column has a fixed width of 250. The data column added next uses the
            // default star width and takes the rest.
            steps_cd.Width = new GridLength(250);

            this.main_grid.ColumnDefinitions.Add(steps_cd);

            ColumnDefinition data_cd = new ColumnDefinition();

            this.main_grid.ColumnDefinitions.Add(data_cd);
        }



        /// <summary>
        /// Holds the result panel of the current grid. It is set in RefillGrid and read by the
        /// hover handler, which stays inactive while this is null.
        /// </summary>
        StackPanel displayed_StepResult = null;

        /// <summary>
        /// Works only on a grid that ResetGrid has just prepared. The buttons' row indices assume
        /// those fixed-height rows exist.
        /// </summary>
        private void RefillGrid()
        {
            if(this.main_grid == null)
                return;
            if(this.calc_seq == null)
                return;

            //Placeholder for result
            this.displayed_StepResult = new StackPanel();
            this.displayed_StepResult.Orientation = Orientation.Horizontal;
            this.displayed_StepResult.Margin = new System.Windows.Thickness(5, 0, 0, 0);
            this.displayed_StepResult.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.displayed_StepResult.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            Grid.SetColumn(this.displayed_StepResult, 1);
            Grid.SetRow(this.displayed_StepResult, 0);
            // The result panel spans several rows of the data column, so long results are not
            // clipped to a single 30-pixel row.
            Grid.SetRowSpan(this.displayed_StepResult, 10);
            this.main_grid.Children.Add(this.displayed_StepResult);


            List<MultiValueCalculationStep> all_parents = null;
            // The list starts out null and is passed by reference, so Flatten supplies the list of
            // steps that get buttons.
            this.calc_seq.Flatten(ref all_parents);
            // Reversing the list puts the buttons in the opposite order to the one Flatten
            // produced.
            all_parents.Reverse();
            int counter = 0;


            foreach (MultiValueCalculationStep step in all_parents)
            {
                //1. Steps on the left  

                Button new_step_element = new Button();
                // If the resource is not found, TryFindResource returns null and the button keeps
                // its default style.
                new_step_element.Style = (Style)new_step_element.TryFindResource("ReliefButtonLeft");
                new_step_element.Content = step.ToString();
                new_step_element.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                new_step_element.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                new_step_element.Margin = new System.Windows.Thickness(0, 0, 0, 2);

                new_step_element.MouseEnter += this.step_MouseEnter;
                new_step_element.MouseLeave += this.step_MouseLeave;
                // The step is stored in Tag so the hover handler can recover it from the sender
                // without a lookup.
                new_step_element.Tag = step;

                Grid.SetColumn(new_step_element, 0);
                // Each button goes into its own row, in list order starting at row 0.
                Grid.SetRow(new_step_element, counter);

                this.main_grid.Children.Add(new_step_element);
                counter++;
            }
        }

        private void step_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Clears the result panel and then, if the hovered step has a non-empty result, shows it
        /// as a table with one line per result row and one text cell per value.
        /// </summary>
        private void step_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if(this.main_grid == null)
                return;
            if(this.displayed_StepResult == null)
                return;
            // The panel is cleared before any of the checks below, so hovering a step with no
            // usable result leaves it empty instead of showing the previous step's values.
            this.displayed_StepResult.Children.Clear();

            Button btn = sender as Button;
            if(btn == null)
                return;
            if(btn.Tag == null)
                return;

            MultiValueCalculationStep step = btn.Tag as MultiValueCalculationStep;
            if(step == null)
                return;
            if(step.Result == null)
                return;
            if(step.Result.Count == 0)
                return;
            // An empty first row is treated the same as no result at all.
            if(step.Result[0].Count == 0)
                return;
            


            if (step.Result.Count > 0)
            {
                StackPanel result_panel = new StackPanel();
                result_panel.Orientation = System.Windows.Controls.Orientation.Vertical;
                result_panel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                result_panel.VerticalAlignment = System.Windows.VerticalAlignment.Top;



                // At most the first 10 result rows are drawn. For example, a result with 25 rows
                // shows rows 0 to 9 and then the ellipsis line.
                for (int j = 0; j < 10 && j < step.Result.Count; j++)
                {

                    StackPanel line = new StackPanel();
                    line.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    line.Margin = new System.Windows.Thickness(0, 0, 0, 2);
                    line.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    line.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                    for (int k = 0; k < step.Result[j].Count; k++)
                    {
                        TextBlock left_buffer_data = new TextBlock();
                        left_buffer_data.MinWidth = 50;
                        // Each value is formatted with two decimal places ("F2"), and every cell
                        // is at least 50 pixels wide so the columns roughly line up.
                        left_buffer_data.Text = Parameter.ValueToString(step.Result[j][k], "F2");

                        // Even columns get navy text on a partly transparent white background, and
                        // odd columns get black text on a fully transparent one, so adjacent
                        // columns can be told apart.
                        left_buffer_data.Foreground = (k % 2 == 0) ? new SolidColorBrush(Colors.Navy) : new SolidColorBrush(Colors.Black);
                        left_buffer_data.Background = (k % 2 == 0) ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#66ffffff")) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00ffffff"));
                        line.Children.Add(left_buffer_data);
                    }
                    result_panel.Children.Add(line);
                }

                // The ellipsis line uses the column count of row 0, so it lines up with the first
                // row even if later rows differ in length.
                if (step.Result.Count > 10)
                {
                    StackPanel line = new StackPanel();
                    line.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    line.Margin = new System.Windows.Thickness(0, 0, 0, 2);
                    line.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    line.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                    for (int k = 0; k < step.Result[0].Count; k++)
                    {
                        TextBlock left_buffer_data = new TextBlock();
                        left_buffer_data.MinWidth = 50;
                        left_buffer_data.Text = " . . . ";

                        left_buffer_data.Foreground = (k % 2 == 0) ? new SolidColorBrush(Colors.Navy) : new SolidColorBrush(Colors.Black);
                        left_buffer_data.Background = (k % 2 == 0) ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#66ffffff")) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00ffffff"));
                        line.Children.Add(left_buffer_data);
                    }

                    result_panel.Children.Add(line);
                }


                this.displayed_StepResult.Children.Add(result_panel);
            }
        }
    }
}
