using ParameterStructure.Algorithms.ComponentFactory;
using ParameterStructure.Component;
using ParameterStructure.Parameters;
using Xunit;
using static Tests.Components.ComponentTestData;
using ParameterType = ParameterStructure.Parameter.Parameter;

namespace Tests.Components
{
#pragma warning disable CS0618 // ParameterDummy is marked obsolete but still part of the loader
    public class ParameterDummyAndReservedNameTests
    {
        [Fact]
        public void ParameterDummy_JudgesLimitsWhenValueIsSet()
        {
            var dummy = new ParameterDummy { ValueMin = 0, ValueMax = 100 };
            var changes = new List<string>();
            dummy.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            dummy.ValueCurrent = 100;
            Assert.True(dummy.IsWithinLimits);
            Assert.Equal(new[] { "IsWithinLimits", "ValueCurrent" }, changes);

            dummy.ValueCurrent = 100.5;
            Assert.False(dummy.IsWithinLimits);
            // Changing a limit does not judge the value again
            dummy.ValueMax = 200;
            Assert.False(dummy.IsWithinLimits);
            dummy.ValueCurrent = double.NaN;
            Assert.False(dummy.IsWithinLimits);

            // Every setter raises its event, also without a change
            changes.Clear();
            dummy.Name = dummy.Name;
            Assert.Equal(new[] { "Name" }, changes);

            dummy.Category = Category.Heating;
            dummy.Propagation = InfoFlow.Input;
            dummy.RevertToDefault();
            Assert.Equal(string.Empty, dummy.Name);
            Assert.Equal(Category.NoNe, dummy.Category);
            Assert.Equal(InfoFlow.MIXED, dummy.Propagation);
            Assert.Equal(100, dummy.ValueMax);
            Assert.Equal(0, dummy.ValueCurrent);
            Assert.True(dummy.IsWithinLimits);
            Assert.True(ParameterDummy.DEFAULT.IsWithinLimits);
        }

        [Fact]
        public void ReservedNames_AreGroupedAndUnique_AndMarkImportantParameters()
        {
            var records = ParameterType.RESERVED_NAMES;
            Assert.Null(records[0].Name);
            var names = records.Where(x => x.Name != null).Select(x => x.Name).ToList();
            Assert.Equal(names.Count, names.Distinct().Count());
            Assert.Contains("RP_AREA", names);
            Assert.All(records.Where(x => x.Name == null), x => Assert.False(string.IsNullOrEmpty(x.Definition)));

            var factory = NewFactory();
            var building = Root(factory, "Building");
            var room = Child(factory, building, "Room_00", "Room");
            var area = Param(room, "RP_AREA", 20.0);
            Param(room, "area", 20.0);

            ComponentFactoryManagementParameters.GetImportantParameters(factory, out var parameters, out var parents, out var visualizations);

            Assert.Same(area, Assert.Single(parameters));
            Assert.Equal(new[] { building, room }, Assert.Single(parents));
            Assert.Equal("Area", Assert.Single(visualizations).Definition);
        }
    }
#pragma warning restore CS0618
}
