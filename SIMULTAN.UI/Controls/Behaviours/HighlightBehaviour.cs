/*
 * Attached Text and Regex properties for a TextBlock. Whenever either one changes, OnChanged
 * rebuilds the block's inlines from scratch, splitting the text into plain runs and highlighted
 * runs at each regex match.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SIMULTAN.UI.Controls.Behaviours
{
    /// <summary>
    /// Shows Text in a <see cref="TextBlock"/> with the parts that Regex matches (e.g. a search) on a yellow-ish background
    /// </summary>
    public static class HighlightBehaviour
    {
        public static string GetText(DependencyObject obj) => (string)obj.GetValue(TextProperty);
        public static void SetText(DependencyObject obj, string value) => obj.SetValue(TextProperty, value);
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached("Text", typeof(string), typeof(HighlightBehaviour), new PropertyMetadata(null, OnChanged));

        public static Regex GetRegex(DependencyObject obj) => (Regex)obj.GetValue(RegexProperty);
        public static void SetRegex(DependencyObject obj, Regex value) => obj.SetValue(RegexProperty, value);
        public static readonly DependencyProperty RegexProperty =
            DependencyProperty.RegisterAttached("Regex", typeof(Regex), typeof(HighlightBehaviour), new PropertyMetadata(null, OnChanged));

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var block = (TextBlock)d;
            // A null Text is treated as empty, so the Substring calls below always have a string
            // to work on.
            var text = GetText(d) ?? string.Empty;
            int start = 0;
            block.Inlines.Clear();
            if (GetRegex(d) != null)
            {
                // Matches come in order, and start marks the end of the previous match. For
                // example, text "abcab" with regex "b" gives the runs "a", [b], "ca", [b]. The
                // remaining tail, here "", is added after the loop.
                foreach (Match match in GetRegex(d).Matches(text))
                {
                    block.Inlines.Add(new Run(text.Substring(start, match.Index - start)));
                    block.Inlines.Add(new Run(match.Value) { Background = Brushes.Khaki });
                    start = match.Index + match.Length;
                }
            }
            // Without a regex, the whole text becomes one plain run.
            block.Inlines.Add(new Run(text.Substring(start)));
        }
    }
}
