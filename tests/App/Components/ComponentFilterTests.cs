/*
 * Checks that ParameterPropagationFilter matches a parameter only when its propagation equals the
 * one given to the filter.
 */
using ComponentBuilder.ViewNEW.Components.Filter;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using Xunit;

namespace Tests.App.Components
{
    public class ComponentFilterTests
    {
        [Fact]
        public void ParameterPropagationFilter_MatchesOnlyTheExpectedPropagation()
        {
            var filter = new ParameterPropagationFilter(InfoFlow.Output);
            var output = new Parameter("o", "-", 1, ParameterOperations.All) { Propagation = InfoFlow.Output };
            var mixed = new Parameter("m", "-", 1, ParameterOperations.All) { Propagation = InfoFlow.MIXED };

            Assert.True(filter.IsMatch(output));
            Assert.False(filter.IsMatch(mixed));
            // A null parameter gives false instead of an exception.
            Assert.False(filter.IsMatch((Parameter)null));
        }
    }
}
