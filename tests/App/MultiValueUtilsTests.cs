using ComponentBuilder.Util;
using ParameterStructure.Values;
using SIMULTAN;
using Xunit;

namespace Tests.App
{
    public class MultiValueUtilsTests
    {
        [Fact]
        public void DuplicateValueField_AddsANamedCopyToTheSameFactory()
        {
            var factory = new MultiValueFactory();
            var table = new MultiValueTable(new[] { 0.0, 1.0 }, "m", new[] { 0.0 }, "s", new[] { 0.0 }, "kg", new[] { 1.0, 2.0 }, true, "Loads");
            factory.Add(table);

            var copy = MultiValueUtils.DuplicateValueField(table);

            Assert.NotSame(table, copy);
            Assert.Equal(string.Format(Lang.CM_MV_COPY_NAME_FORMAT, "Loads"), copy.Name);
            Assert.Same(factory, copy.Factory);
            Assert.Contains(copy, factory.ValueRecord);
            Assert.Equal("Loads", table.Name);
            Assert.Throws<ArgumentNullException>(() => MultiValueUtils.DuplicateValueField(null));
        }
    }
}
