/*
 * PreviewWidget draws a grid preview of an Excel sheet from the write-rule mappings in Input. Each
 * time Input changes, the callback first sizes the grid to reach the furthest cell any mapping's
 * range covers, then rebuilds all rows, columns and cell visuals. Text cells get a light resource
 * brush; numeric cells are gold with bold values. Display must run after CalculateSize, because it
 * reads the nr_rows and nr_columns that CalculateSize sets. Inside Display, a trace matrix records
 * which cells hold data, so that each remaining cell shows its sheet address instead.
 */
using ComponentBuilder.Properties;
using EXCELImportExport;
using ParameterStructure.EXCEL;
using ParameterStructure.Parameter;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/*
    Functions:
    - This widget displays the preview of the blank excel sheet including imported data
*/

namespace ComponentBuilder.ViewNEW.ExcelTools.Preview
{
    /// <summary>
    /// This widget displays the preview of the blank excel sheet including imported data
    /// </summary>
    public partial class PreviewWidget : Grid
    {
        /////////////////////////////////////////////////////////////////////
        // DEFINITION OF DEPENDENCY PROPERTIES

        // input: List<DataToExcelMapping>

        /// <summary>
        /// The input mappings from write rules (typed data)
        /// </summary>
        public List<DataToExcelMapping> Input
        {
            get { return (List<DataToExcelMapping>)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
        /// <summary>
        /// The input mappings from write rules (typed data)
        /// </summary>
        public static readonly DependencyProperty InputProperty =
            DependencyProperty.Register("Input", typeof(List<DataToExcelMapping>), typeof(PreviewWidget),
            new UIPropertyMetadata(new List<DataToExcelMapping>(), new PropertyChangedCallback(InputPropertyChangedCallback)));
        /// <summary>
        /// [reaction]: Redisplays the default excel sheet including custom values
        /// </summary>
        static void InputPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so d is the instance whose Input changed; any other object
            // returns without doing anything.
            PreviewWidget pw = d as PreviewWidget;
            if (pw == null) return;

            // Order matters here: Display builds exactly nr_rows by nr_columns cells, so the
            // counts must be refreshed first.
            pw.CalculateSize();
            pw.Display();
        }

        /// <summary>
        /// Grid size in cells, never below 1 each; both are reset and recomputed by CalculateSize
        /// on every Input change.
        /// </summary>
        private int nr_columns = 1;
        private int nr_rows = 1;

        /// <summary>
        /// Calculates the size of the output grid
        /// </summary>
        void CalculateSize()
        {
            // calculate required space
            nr_columns = 1; nr_rows = 1;
            if (Input != null && Input.Count > 0)
            {
                foreach (DataToExcelMapping d in Input)
                {
                    // The code treats X and Y as the 1-based start column and row, and Z and W as
                    // the column and row counts, so the last column is X+Z-1. For example, X=2 and
                    // Z=3 cover columns 2 to 4, so nr_columns becomes at least 4.
                    nr_columns = Math.Max(nr_columns, (int)(d.Range.X + d.Range.Z - 1));
                    nr_rows = Math.Max(nr_rows, (int)(d.Range.Y + d.Range.W - 1));
                }
            }
        }

        /// <summary>
        /// Every row and every column gets these as fixed pixel sizes, so the preview does not
        /// resize to fit its content.
        /// </summary>
        private static readonly int MIN_ROW_HEIGHT = 30;
        private static readonly int MAX_COL_WIDTH = 90;

        /// <summary>
        /// [reaction]: Displays the default excel sheet including custom values
        /// </summary>
        void Display()
        {
            // REMOVE CHILDREN
            Children.Clear();
            // Definitions are cleared along with children, so a smaller new input also shrinks the
            // grid.
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();

            // ADD ROWS AND COLUMNS

            for (int i = 0; i < nr_rows; i++)
            {
                RowDefinition rd = new RowDefinition();
                rd.Height = new GridLength(MIN_ROW_HEIGHT);
                RowDefinitions.Add(rd);
            }

            for (int i = 0; i < nr_columns; i++)
            {
                ColumnDefinition cd = new ColumnDefinition();
                cd.Width = new GridLength(MAX_COL_WIDTH);
                ColumnDefinitions.Add(cd);
            }

            // TRACKING OF FREE SPACE

            List<List<bool>> traceMatrix = new List<List<bool>>(); // rows,columns
            // The matrix is indexed [row][column], 0-based and all false at the start; a cell
            // becomes true when data is placed in it.
            for (int i=0;i<nr_rows; i++)
            {
                var row=Enumerable.Repeat(false, nr_columns).ToList();
                traceMatrix.Add(row);
            }

            // TYPED DATA

            foreach (DataToExcelMapping dataToWrite in Input ?? Enumerable.Empty<DataToExcelMapping>())
            {
                // A range starting before column or row 1 is skipped entirely, because converting
                // to 0-based indices would give negative grid positions.
                if (dataToWrite.Range.X < 1) continue;
                if (dataToWrite.Range.Y < 1) continue;

                // TextData wins when both are set; NumericData is only drawn when TextData is
                // null.
                if (dataToWrite.TextData != null)
                {
                    for(int i=0;i< dataToWrite.TextData.Count; i++)
                    {
                        List<string> tdRow = dataToWrite.TextData[i];

                        for (int k = 0; k < tdRow.Count; k++)
                        {
                            Border newBorder = new Border();
                            // TryFindResource returns null if the key is not found, which leaves
                            // the border without a background.
                            newBorder.Background = (Brush)TryFindResource("DT_Brush_Light");
                            newBorder.BorderThickness = new Thickness(1);
                            // This converts a 1-based sheet position to a 0-based grid index: with
                            // Y=3 and i=0, the cell goes to grid row 2.
                            Grid.SetRow(newBorder, (int)dataToWrite.Range.Y + i - 1);
                            Grid.SetColumn(newBorder, (int)dataToWrite.Range.X + k - 1);

                            // The border is added before the text, so the text renders above it in
                            // the same cell.
                            Children.Add(newBorder);

                            TextBlock nb = new TextBlock();
                            nb.Text = tdRow[k];
                            nb.Padding = new Thickness(5, 5, 0, 0);
                            Grid.SetRow(nb, (int)dataToWrite.Range.Y + i - 1);
                            Grid.SetColumn(nb, (int)dataToWrite.Range.X + k - 1);

                            Children.Add(nb);

                            // Marking the cell as occupied keeps the free-space pass from drawing
                            // an address label over the data.
                            traceMatrix[(int)dataToWrite.Range.Y + i - 1][(int)dataToWrite.Range.X + k - 1] = true;
                        }
                    }
                }
                else if (dataToWrite.NumericData != null)
                {
                    for (int i = 0; i < dataToWrite.NumericData.Count; i++)
                    {
                        List<double> tdRow = dataToWrite.NumericData[i];

                        for (int k = 0; k < tdRow.Count; k++)
                        {
                            Border newBorder = new Border();
                            newBorder.Background = Brushes.Gold;
                            newBorder.BorderThickness = new Thickness(1);
                            Grid.SetRow(newBorder, (int)dataToWrite.Range.Y + i - 1);
                            Grid.SetColumn(newBorder, (int)dataToWrite.Range.X + k - 1);

                            Children.Add(newBorder);

                            TextBlock nb = new TextBlock();
                            nb.FontWeight = FontWeights.Bold;
                            // Numeric values are shown through Parameter.ValueToString with the
                            // "F4" format string.
                            nb.Text = Parameter.ValueToString(tdRow[k],"F4");
                            nb.Padding = new Thickness(5, 5, 0, 0);
                            Grid.SetRow(nb, (int)dataToWrite.Range.Y + i - 1);
                            Grid.SetColumn(nb, (int)dataToWrite.Range.X + k - 1);

                            this.Children.Add(nb);

                            traceMatrix[(int)dataToWrite.Range.Y + i - 1][(int)dataToWrite.Range.X + k - 1] = true;
                        }
                    }
                }
            }

            // free space

            for(int i=0;i<nr_rows; i++)
            {
                for(int k=0;k<nr_columns; k++)
                {
                    // Only cells that no mapping filled get the dimmed address label.
                    if (traceMatrix[i][k] == false) //free space
                    {
                        Border newBorder = new Border();
                        newBorder.Background = Brushes.FloralWhite;
                        newBorder.BorderThickness = new Thickness(1);
                        Grid.SetRow(newBorder, i );
                        Grid.SetColumn(newBorder, k );

                        this.Children.Add(newBorder);

                        TextBlock nb = new TextBlock();
                        // k and i are 0-based, so 1 is added to each to get the sheet's column and
                        // row; the column number is turned into letters and the row number is
                        // appended.
                        nb.Text = ExcelConnector.LettersFromAnyNr(k+1) + (i+1);
                        nb.Foreground = Brushes.DimGray;
                        nb.FontWeight = FontWeights.Bold;
                        nb.FontSize = 10;
                        nb.Padding = new Thickness(1, 0, 0, 0);
                        Grid.SetRow(nb, i );
                        Grid.SetColumn(nb, k );

                        this.Children.Add(nb);
                    }
                }
            }
        }
    }
}
