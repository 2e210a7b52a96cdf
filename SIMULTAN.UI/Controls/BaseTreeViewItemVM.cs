using SIMULTAN.UI.Controls.FastTreeView;
using SIMULTAN.UI.Filters;
using SIMULTAN.Util;
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;

namespace SIMULTAN.UI.Controls
{
    /// <summary>
    /// Base class for the view models of the items shown in a <see cref="FastTreeView.FastTreeView"/>.
    /// Holds the selection, expansion and editing state of the item and applies filters to the item and its children.
    /// </summary>
    public abstract class BaseTreeViewItemVM : PropertyChangedBase, IFastTreeViewVM
    {
        /// <summary>
        /// Raised by <see cref="BringIntoView"/>. The sender is the item that wants to be shown.
        /// </summary>
        public static event EventHandler BringIntoViewRequested;

        /// <summary>
        /// Gets or sets whether the item is selected
        /// </summary>
        public virtual bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.NotifyPropertyChanged(nameof(IsSelected));
                }
            }
        }
        private bool isSelected = false;

        /// <summary>
        /// Gets or sets whether the children of the item are shown
        /// </summary>
        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                if (this.isExpanded != value)
                {
                    this.isExpanded = value;
                    this.NotifyPropertyChanged(nameof(IsExpanded));
                }
            }
        }
        private bool isExpanded = false;

        /// <summary>
        /// Gets or sets whether the item is edited (e.g. renamed) in the tree at the moment
        /// </summary>
        public bool IsEditing
        {
            get { return this.isEditing; }
            set
            {
                if (this.isEditing != value)
                {
                    this.isEditing = value;
                    this.NotifyPropertyChanged(nameof(IsEditing));
                }
            }
        }
        private bool isEditing = false;

        /// <summary>
        /// True when the item or one of its children matched the filter that was applied last
        /// (see <see cref="Filter(IFilter, Regex)"/>). Views show only matching items.
        /// </summary>
        public bool IsMatch
        {
            get { return this.isMatch; }
            protected set
            {
                if (this.isMatch != value)
                {
                    this.isMatch = value;
                    this.NotifyPropertyChanged(nameof(IsMatch));
                }
            }
        }
        private bool isMatch = true;

        /// <summary>
        /// The regular expression that marks the texts of the item that are highlighted, or null
        /// </summary>
        public Regex HighlightRegex
        {
            get { return this.highlightRegex; }
            private set
            {
                if (this.highlightRegex != value)
                {
                    this.highlightRegex = value;
                    this.NotifyPropertyChanged(nameof(HighlightRegex));
                }
            }
        }
        private Regex highlightRegex = null;

        /// <summary>
        /// The children that are shown (they may be filtered and sorted), or null when the item has no children
        /// </summary>
        public virtual IEnumerable Children => null;

        /// <summary>
        /// All children of the item, also the ones that are not shown at the moment
        /// </summary>
        public virtual IEnumerable UnfilteredChildren => Children;

        /// <summary>
        /// Applies a filter to the item and all its children and sets <see cref="IsMatch"/>.
        /// An item matches when there is no filter, when the filter matches it or when one of its children matches.
        /// When the filter is not expansion preserving (<see cref="IFilter.IsExpansionPreserving"/>), items with
        /// matching children are expanded.
        /// </summary>
        /// <param name="filter">The filter, or null to show all items</param>
        /// <param name="highlightRegex">The regular expression for highlighting texts, or null</param>
        /// <returns>The new value of <see cref="IsMatch"/></returns>
        public virtual bool Filter(IFilter filter, Regex highlightRegex)
        {
            this.HighlightRegex = highlightRegex;

            bool anyChildMatches = false;
            var children = this.UnfilteredChildren;
            if (children != null)
            {
                // ToList: filtering may refresh views that are enumerated here
                foreach (var child in children.OfType<BaseTreeViewItemVM>().ToList())
                {
                    if (child.Filter(filter, highlightRegex))
                        anyChildMatches = true;
                }
            }

            bool selfMatches = filter == null || filter.IsMatch(this);
            this.IsMatch = selfMatches || anyChildMatches;

            if (filter != null && anyChildMatches && !filter.IsExpansionPreserving)
                this.IsExpanded = true;

            return this.IsMatch;
        }

        /// <summary>
        /// Asks the trees that show this item to scroll it into view. The parents of the item have to be expanded.
        /// </summary>
        public void BringIntoView()
        {
            BringIntoViewRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
