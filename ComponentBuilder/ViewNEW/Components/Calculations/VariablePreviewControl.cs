/*
 * Custom-drawn WPF control that paints a table of doubles, with a header band on top and a side
 * bar on the left. OnRender does all the work: it draws backgrounds, separator and grid lines and
 * centered cell text from Values. It then draws row headers in the side bar and column headers in
 * the top band, each as a group line plus a name line. Headers are placed only by their index,
 * independent of the value dimensions, and are drawn even when Values is empty.
 */
using SIMULTAN.Util;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    public class VariablePreviewControl : Control
    {
        public static readonly DependencyProperty ValuesProperty
            = DependencyProperty.Register("Values", typeof(object), typeof(VariablePreviewControl), new PropertyMetadata(null));

        public static readonly DependencyProperty RowHeadersProperty
            = DependencyProperty.Register("RowHeaders", typeof(List<(string Group, string Name)>), typeof(VariablePreviewControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ColumnHeadersProperty
            = DependencyProperty.Register("ColumnHeaders", typeof(List<(string Group, string Name)>), typeof(VariablePreviewControl), new PropertyMetadata(null));

        /// <summary>
        /// Typed as object, but the getter casts to double[,], so it must hold a double[,] or null;
        /// any other value throws InvalidCastException when read.
        /// </summary>
        public object Values
        {
            get { return (double[,])GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public List<(string Group, string Name)> RowHeaders
        {
            get { return (List<(string Group, string Name)>)GetValue(RowHeadersProperty); }
            set { SetValue(RowHeadersProperty, value); }
        }

        public List<(string Group, string Name)> ColumnHeaders
        {
            get { return (List<(string Group, string Name)>)GetValue(ColumnHeadersProperty); }
            set { SetValue(ColumnHeadersProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            // Passed to every FormattedText so glyphs render at the monitor's DPI.
            double dpiScale = dpi.PixelsPerDip;

            // The WPF typeface is chosen by the name of the WinForms default system font.
            Typeface typeface = new Typeface(System.Drawing.SystemFonts.DefaultFont.SystemFontName);
            Pen standardLinePen = new Pen(this.Foreground, 1);
            // The 2-unit pen separates the headers from the cells; the 1-unit pen draws the inner
            // grid.
            Pen mainLinePen = new Pen(this.Foreground, 2);

            base.OnRender(drawingContext);

            // Fixed layout in device-independent units: cells are 100 wide and 22 high, the top
            // band is 40 high and the side bar is 75 wide.
            double itemHeight = 22;
            double itemWidth = 100;

            double sideBarHeight = 40;
            double sideBarWidth = 75;

            double[,] values = (double[,])this.Values;
            // The null check must come before GetLength; an array with zero rows or columns draws
            // no grid or cells.
            if (this.Values != null && values.GetLength(0) > 0 && values.GetLength(1) > 0)
            {
                //Draw background
                Brush bgBrush = this.FindResource("DT_Brush_Light") as Brush;
                // FindResource throws if DT_Brush_Light can't be found. For 3 rows and 2 columns,
                // the top band covers x 75 to 275 and y 0 to 40, and the side bar covers x 0 to 75
                // and y 40 to 106.
                drawingContext.DrawRectangle(bgBrush, null, new Rect(sideBarWidth, 0, itemWidth * values.GetLength(1), sideBarHeight));
                drawingContext.DrawRectangle(bgBrush, null, new Rect(0, sideBarHeight, sideBarWidth, values.GetLength(0) * itemHeight));

                //Draw lines
                drawingContext.DrawLine(mainLinePen, new Point(0, sideBarHeight), new Point(sideBarWidth + values.GetLength(1) * itemWidth, sideBarHeight));
                drawingContext.DrawLine(mainLinePen, new Point(sideBarWidth, 0), new Point(sideBarWidth, sideBarHeight + values.GetLength(0) * itemHeight));

                // Starts at 1 because the thick line at y 40 already bounds the first row; with 3
                // rows, thin lines fall at y 62 and y 84.
                for (int row = 1; row < values.GetLength(0); row++)
                {
                    drawingContext.DrawLine(standardLinePen, new Point(0, sideBarHeight + row * itemHeight), new Point(sideBarWidth + values.GetLength(1) * itemWidth, sideBarHeight + row * itemHeight));
                }

                // Likewise, the first column is bounded by the thick line at x 75; with 2 columns,
                // one thin line is drawn at x 175.
                for (int col = 1; col < values.GetLength(1); col++)
                {
                    drawingContext.DrawLine(standardLinePen, new Point(sideBarWidth + col * itemWidth, 0), new Point(sideBarWidth + col * itemWidth, sideBarHeight + values.GetLength(0) * itemHeight));
                }

                for (int row = 0; row < values.GetLength(0); row++)
                {
                    for (int col = 0; col < values.GetLength(1); col++)
                    {
                        FormattedText ft = new FormattedText(values[row, col].ToDisplayString("F3"),
                                   SIMULTAN.Util.Localize.LocalizationProvider.Instance.Culture, FlowDirection.LeftToRight,
                                   typeface, 12, this.Foreground, dpiScale);

                        // Value text is capped at 50 units wide, trimmed with an ellipsis, then
                        // centered in its cell; for example, cell (1,1) centers on x 225, y 73.
                        ft.MaxTextWidth = itemWidth - 50;
                        ft.MaxTextHeight = itemHeight;
                        ft.Trimming = TextTrimming.CharacterEllipsis;

                        drawingContext.DrawText(ft, new Point(sideBarWidth + col * itemWidth + itemWidth / 2 - ft.Width / 2, sideBarHeight + row * itemHeight + itemHeight / 2 - ft.Height / 2));
                    }
                }
            }

            if (this.RowHeaders != null)
            {
                for (int idx = 0; idx < this.RowHeaders.Count; idx++)
                {
                    FormattedText ft = new FormattedText(this.RowHeaders[idx].Group,
                               SIMULTAN.Util.Localize.LocalizationProvider.Instance.Culture, FlowDirection.LeftToRight,
                               typeface, 12, this.Foreground, dpiScale);

                    // The group text starts at x 3 and may use up to 47 units; the name below
                    // starts at x 50 with up to 25 units, in the same row.
                    ft.MaxTextWidth = sideBarWidth - 28;
                    ft.MaxTextHeight = itemHeight;
                    ft.Trimming = TextTrimming.CharacterEllipsis;

                    drawingContext.DrawText(ft, new Point(3, sideBarHeight + idx* itemHeight + itemHeight / 2 - ft.Height / 2));

                    FormattedText ft2 = new FormattedText(this.RowHeaders[idx].Name,
                               SIMULTAN.Util.Localize.LocalizationProvider.Instance.Culture, FlowDirection.LeftToRight,
                               typeface, 12, this.Foreground, dpiScale);

                    ft2.MaxTextWidth = sideBarWidth - 50;
                    ft2.MaxTextHeight = itemHeight;
                    ft2.Trimming = TextTrimming.CharacterEllipsis;

                    drawingContext.DrawText(ft2, new Point(sideBarWidth - 25, sideBarHeight + idx * itemHeight + itemHeight / 2 - ft.Height / 2));
                }
            }

            if (this.ColumnHeaders != null)
            {
                for (int idx = 0; idx < this.ColumnHeaders.Count; idx++)
                {
                    FormattedText ft = new FormattedText(this.ColumnHeaders[idx].Group,
                               SIMULTAN.Util.Localize.LocalizationProvider.Instance.Culture, FlowDirection.LeftToRight,
                               typeface, 12, this.Foreground, dpiScale);

                    ft.MaxTextWidth = sideBarWidth;
                    ft.MaxTextHeight = itemHeight;
                    ft.Trimming = TextTrimming.CharacterEllipsis;

                    // Group text is centered over its column at the top edge; the name below is
                    // centered at y 20 using its own width.
                    drawingContext.DrawText(ft, new Point(sideBarWidth + idx * itemWidth + itemWidth / 2 - ft.Width / 2, 0));

                    FormattedText ft2 = new FormattedText(this.ColumnHeaders[idx].Name,
                               SIMULTAN.Util.Localize.LocalizationProvider.Instance.Culture, FlowDirection.LeftToRight,
                               typeface, 12, this.Foreground, dpiScale);

                   ft.MaxTextHeight = itemHeight;
                    ft.MaxTextWidth = sideBarWidth - 50;
                    ft.Trimming = TextTrimming.CharacterEllipsis;

                    drawingContext.DrawText(ft2, new Point(sideBarWidth + idx * itemWidth + itemWidth / 2 - ft2.Width / 2, 20));
                }
            }
        }
    }
}
