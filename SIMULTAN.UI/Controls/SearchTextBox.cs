using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SIMULTAN.UI.Controls
{
    /// <summary>
    /// Event arguments of <see cref="SearchTextBox.Search"/>
    /// </summary>
    public class SearchEventArgs : EventArgs
    {
        /// <summary>
        /// The text the user has entered
        /// </summary>
        public string SearchString { get; }
        /// <summary>
        /// A regular expression that matches texts containing the search text, or null when the search text is empty
        /// </summary>
        public Regex MatchRegex { get; }
        /// <summary>
        /// A regular expression that finds the parts of a text to highlight, or null when the search text is empty
        /// </summary>
        public Regex HighlightRegex { get; }

        public SearchEventArgs(string searchString)
        {
            this.SearchString = searchString ?? string.Empty;
            if (this.SearchString.Length > 0)
            {
                var pattern = ToPattern(this.SearchString);
                this.MatchRegex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                this.HighlightRegex = new Regex("(" + pattern + ")", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
        }

        /// <summary>
        /// Turns a search text into a regular expression pattern. The text is taken literally, except for the wildcards
        /// '*' (any number of characters) and '?' (one character).
        /// </summary>
        /// <param name="searchString">The search text</param>
        public static string ToPattern(string searchString)
        {
            return Regex.Escape(searchString).Replace(@"\*", ".*").Replace(@"\?", ".");
        }
    }

    /// <summary>
    /// A text box for search texts. Raises <see cref="Search"/> shortly after the user stops typing, and at once on Enter.
    /// Escape clears the text.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        static SearchTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
        }

        /// <summary>
        /// Raised when the search text should be applied
        /// </summary>
        public event EventHandler<SearchEventArgs> Search;

        private DispatcherTimer timer;

        public SearchTextBox()
        {
            this.timer = new DispatcherTimer(DispatcherPriority.Input) { Interval = TimeSpan.FromMilliseconds(300) };
            this.timer.Tick += (s, e) => this.RaiseSearch();
        }

        /// <inheritdoc />
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            this.timer.Stop();
            this.timer.Start();
        }

        /// <inheritdoc />
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.RaiseSearch();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                this.Text = string.Empty;
                this.RaiseSearch();
                e.Handled = true;
            }
            else
                base.OnKeyDown(e);
        }

        /// <summary>
        /// Raises <see cref="Search"/> with the current text
        /// </summary>
        public void RaiseSearch()
        {
            this.timer.Stop();
            this.Search?.Invoke(this, new SearchEventArgs(this.Text));
        }
    }
}
