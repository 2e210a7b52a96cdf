/*
 * Tests the generic filter classes and tree filtering of tree view items. Small filter subclasses
 * supply IsMatchInternal for strings or Node items. The tests check the untyped IsMatch entry
 * point and that chained filters match only together. They also check how
 * BaseTreeViewItemVM.Filter sets IsMatch, IsExpanded and HighlightRegex down a small tree of Node
 * items.
 */
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Filters;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.UI
{
    public class FilterTests
    {
        private class NameFilter : BaseRegexFilter<string>
        {
            public NameFilter(Regex regex, IFilter<string> chained = null) : base(regex, chained) { }
            /// <summary>
            /// Filter is the regex handed to the base constructor; null items never match.
            /// </summary>
            protected override bool IsMatchInternal(string item) => item != null && Filter.IsMatch(item);
        }

        private class LengthFilter : ChainableFilter<string>
        {
            private int max;
            public LengthFilter(int max, IFilter<string> chained = null) : base(chained) { this.max = max; }
            protected override bool IsMatchInternal(string item) => item != null && item.Length <= max;
        }

        private class Node : BaseTreeViewItemVM
        {
            public string Name { get; }
            public List<Node> Nodes { get; } = new List<Node>();
            public Node(string name, params Node[] children) { Name = name; Nodes.AddRange(children); }
            /// <summary>
            /// A node without children reports null rather than an empty list.
            /// </summary>
            public override IEnumerable Children => Nodes.Count == 0 ? null : Nodes;
        }

        private class NodeFilter : BaseRegexFilter<BaseTreeViewItemVM>
        {
            public NodeFilter(Regex regex) : base(regex) { }
            protected override bool IsMatchInternal(BaseTreeViewItemVM item) => Filter.IsMatch(((Node)item).Name);
        }

        private class PreservingNodeFilter : BaseFilter<BaseTreeViewItemVM>
        {
            /// <summary>
            /// The second tree test shows that, with this filter, a match on the leaf leaves
            /// root.IsExpanded false, unlike NodeFilter.
            /// </summary>
            protected override bool IsMatchInternal(BaseTreeViewItemVM item) => ((Node)item).Name == "leaf";
        }

        [Fact]
        public void UntypedIsMatch_TestsOnlyObjectsOfTheFilterType()
        {
            IFilter filter = new NameFilter(new Regex("ab"));

            Assert.True(filter.IsMatch((object)"xaby"));
            Assert.False(filter.IsMatch((object)"xy"));
            // An int is not a string, so the untyped IsMatch returns false for it.
            Assert.False(filter.IsMatch(42));
        }

        [Fact]
        public void ChainedFilters_MatchOnlyWhenAllMatch()
        {
            // The chain allows at most 4 characters and is chained to a filter for names that
            // start with a.
            var chain = new LengthFilter(4, new NameFilter(new Regex("^a")));

            Assert.True(chain.IsMatch("abc"));
            Assert.False(chain.IsMatch("bcd"));     // fails the chained filter
            Assert.False(chain.IsMatch("abcdef"));  // fails the own rule
            Assert.True(new LengthFilter(4).IsMatch("abcd"));
        }

        [Fact]
        public void TreeFilter_ParentsOfMatchesStayVisibleAndExpand()
        {
            var leaf = new Node("leaf");
            var other = new Node("other");
            var middle = new Node("middle", leaf, other);
            var root = new Node("root", middle);
            var highlight = new Regex("(leaf)");

            // Filter returns whether anything in the tree matched; middle counts as a match
            // because its child leaf does, and every ancestor of a match is expanded.
            Assert.True(root.Filter(new NodeFilter(new Regex("leaf")), highlight));
            Assert.True(leaf.IsMatch);
            Assert.False(other.IsMatch);
            Assert.True(middle.IsMatch);
            Assert.True(middle.IsExpanded);
            Assert.True(root.IsExpanded);
            // The highlight regex reaches every node, non-matching ones included.
            Assert.Same(highlight, other.HighlightRegex);

            // No filter shows everything again
            Assert.True(root.Filter(null, null));
            // A null filter resets every node to matching and clears the highlight regex.
            Assert.True(other.IsMatch);
            Assert.Null(other.HighlightRegex);
        }

        [Fact]
        public void TreeFilter_ExpansionPreservingFilterKeepsExpansion_NoMatchHidesAll()
        {
            var leaf = new Node("leaf");
            var root = new Node("root", new Node("middle", leaf));

            Assert.True(root.Filter(new PreservingNodeFilter(), null));
            Assert.False(root.IsExpanded);

            // With no match anywhere, Filter returns false and every node, the root included,
            // stops matching.
            Assert.False(root.Filter(new NodeFilter(new Regex("nothing")), null));
            Assert.False(leaf.IsMatch);
            Assert.False(root.IsMatch);
        }
    }
}
