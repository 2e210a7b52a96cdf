/*
 * Checks how SearchEventArgs turns search text into regexes: * and ? act as wildcards, every other
 * character is literal, matching ignores case, and a null text gives an empty search string with
 * no regexes.
 */
using SIMULTAN.UI.Controls;
using Xunit;

namespace Tests.UI
{
    public class SearchTests
    {
        [Fact]
        public void SearchText_IsLiteralExceptWildcards_AndIgnoresCase()
        {
            var args = new SearchEventArgs("wall*1?");
            Assert.Matches(args.MatchRegex, "Outer WALL type 12");
            // The ? needs exactly one character after the 1, and wall 1 has none.
            Assert.DoesNotMatch(args.MatchRegex, "wall 1");

            var literal = new SearchEventArgs("a.b(c)");
            Assert.Matches(literal.MatchRegex, "xa.b(c)");
            Assert.DoesNotMatch(literal.MatchRegex, "axb(c)");
            // The highlight regex captures the whole literal text in group 1.
            Assert.Equal("a.b(c)", literal.HighlightRegex.Match("za.b(c)z").Groups[1].Value);

            var empty = new SearchEventArgs(null);
            Assert.Equal(string.Empty, empty.SearchString);
            Assert.Null(empty.MatchRegex);
            Assert.Null(empty.HighlightRegex);
        }
    }
}
