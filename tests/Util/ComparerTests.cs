/*
 * Checks AlphaNumericComparer: null sorts first, shorter text comes before its extension, digit
 * runs compare by value so 2 precedes 10, letters compare ignoring case, and values that tie on
 * these still get a fixed order.
 */
using System.Collections.Generic;
using SIMULTAN.Util.Comparer;
using Xunit;

namespace Tests.Util
{
    public class ComparerTests
    {
        [Fact]
        public void AlphaNumericComparer_SortsNumbersByValueAndTextWithoutCase()
        {
            var names = new List<string> { "Layer 10", "layer 2", null, "Layer 1b", "Layer 1", "Layer 02", "Layer", "Wall" };
            names.Sort(new AlphaNumericComparer());

            Assert.Equal(new[] { null, "Layer", "Layer 1", "Layer 1b", "layer 2", "Layer 02", "Layer 10", "Wall" }, names);
            // Values equal when case is ignored still compare as unequal.
            Assert.True(new AlphaNumericComparer().Compare("a", "A") != 0); // equal ignoring case, but the order stays total
        }
    }
}
