using System.Collections.Generic;
using System.Collections.Specialized;
using SIMULTAN.Util.Collections;
using SIMULTAN.Util.Comparer;
using Xunit;

namespace Tests.Util
{
    public class CollectionTests
    {
        [Fact]
        public void AlphaNumericComparer_SortsNumbersByValueAndTextWithoutCase()
        {
            var names = new List<string> { "Layer 10", "layer 2", null, "Layer 1b", "Layer 1", "Layer 02", "Layer", "Wall" };
            names.Sort(new AlphaNumericComparer());

            Assert.Equal(new[] { null, "Layer", "Layer 1", "Layer 1b", "layer 2", "Layer 02", "Layer 10", "Wall" }, names);

            var comparer = new AlphaNumericComparer();
            Assert.Equal(0, comparer.Compare((object)"abc", (object)"abc"));
            Assert.True(comparer.Compare((object)"item9", (object)"item10") < 0);
            Assert.True(comparer.Compare("a", "A") != 0); // equal ignoring case, but the order stays total
        }

        [Fact]
        public void ObservableDictionary_ReportsChangesAsKeyValuePairs()
        {
            var dictionary = new ObservableDictionary<string, int>();
            var events = new List<NotifyCollectionChangedEventArgs>();
            dictionary.CollectionChanged += (s, e) => events.Add(e);

            dictionary.Add("a", 1);
            dictionary["b"] = 2;
            dictionary["a"] = 3;
            Assert.True(dictionary.Remove("b"));
            Assert.False(dictionary.Remove("missing"));
            dictionary.Clear();
            dictionary.Clear(); // already empty: no event

            Assert.Collection(events,
                e => { Assert.Equal(NotifyCollectionChangedAction.Add, e.Action); Assert.Equal(new KeyValuePair<string, int>("a", 1), e.NewItems[0]); },
                e => { Assert.Equal(NotifyCollectionChangedAction.Add, e.Action); Assert.Equal(new KeyValuePair<string, int>("b", 2), e.NewItems[0]); },
                e =>
                {
                    Assert.Equal(NotifyCollectionChangedAction.Replace, e.Action);
                    Assert.Equal(new KeyValuePair<string, int>("a", 3), e.NewItems[0]);
                    Assert.Equal(new KeyValuePair<string, int>("a", 1), e.OldItems[0]);
                },
                e => { Assert.Equal(NotifyCollectionChangedAction.Remove, e.Action); Assert.Equal(new KeyValuePair<string, int>("b", 2), e.OldItems[0]); },
                e => Assert.Equal(NotifyCollectionChangedAction.Reset, e.Action));
            Assert.Empty(dictionary);
        }
    }
}
