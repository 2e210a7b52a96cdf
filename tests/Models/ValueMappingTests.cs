using ParameterStructure.SitePlanner.ValueMapping;
using ParameterStructure.SitePlanner.ValueMapping.Maps;
using ParameterStructure.SitePlanner.ValueMapping.Prefilters;
using ParameterStructure.Values;
using SIMULTAN.UI.Services;
using SitePlanner.ValueMapping;
using SitePlanner.ValueMapping.Prefilters;
using Xunit;

namespace Tests.Models
{
    /// <summary>
    /// Site planner value mapping: a table line picked by a building's component index, turned into one value by a
    /// prefilter (timeline or aggregation) and into a colour by a marker based colour map.
    /// </summary>
    public class ValueMappingTests
    {
        /// <summary>
        /// Rows = buildings 0 and 1, columns = time steps t0..t2
        /// </summary>
        private static MultiValueBigTable Table()
        {
            return new MultiValueBigTable("Demand", "-", "-",
                new[] { new MultiValueBigTableHeader("t0", "h"), new MultiValueBigTableHeader("t1", "h"), new MultiValueBigTableHeader("t2", "h") },
                new[] { new MultiValueBigTableHeader("b0", "-"), new MultiValueBigTableHeader("b1", "-") },
                new[] { new[] { 10.0, 40.0, 25.0 }, new[] { 0.0, 100.0, double.NaN } });
        }

        [Fact]
        public void Widget_MapsTheValuesOfTheChosenPrefilterToColours()
        {
            // as the value mapping tool shows the value map of the active site plan
            var map = new ValueMap();
            map.ParametersAssociations.Add(new ValueMappingAssociation("Demand", new ValueMappingParameters(Table())));
            var widget = new ValueMappingWidgetVM(new ServicesProvider(), map);
            var parameters = map.ActiveParametersAssociation.Parameters;
            var gradient = (MultiLinearGradientColorMap)widget.ValueToColorMapVM.ValueToColorMap;

            // the timeline runs over the column headers; the building's row gives the value of the current time step
            var timeline = (TimelinePrefilterVM)widget.ValuePrefilterVM;
            Assert.True(widget.IsTimelineAvailable);
            Assert.Equal(new[] { "t0", "t1", "t2" }, timeline.Headers);
            timeline.Current = 1;
            Assert.Equal(40.0, parameters.GetValue(0));
            Assert.True(double.IsNaN(parameters.GetValue(2)));
            // default markers: blue at 0, yellow at 50, red at 100; 40 lies 80% of the way from blue to yellow
            Assert.Equal(0xFFCCCC33u, gradient.MapArgb(parameters.GetValue(0)));
            Assert.Equal(0xFFFF0000u, gradient.MapArgb(parameters.GetValue(1)));

            // aggregations skip missing values
            widget.ValuePrefilterVM = widget.Prefilters.Single(x => x.ValuePreFilter is AveragePrefilter);
            Assert.False(widget.IsTimelineAvailable);
            Assert.Equal(50.0, parameters.GetValue(1));
            widget.ValueToColorMapVM = widget.ColorMaps.Single(x => x.ValueToColorMap is MultiThresholdColorMap);
            Assert.Same(widget.ValueToColorMapVM.ValueToColorMap, parameters.ValueToColorMap);

            // with the rows as time line the building's index picks a column, and the timeline shows the row headers
            widget.ValuePrefilterVM = timeline;
            widget.ActiveParametersAssociation.ComponentIndexUsage = ComponentIndexUsage.LinkedRow;
            Assert.Equal(new[] { "b0", "b1" }, timeline.Headers);
            Assert.Equal(new[] { 40.0, 100.0 }, parameters.GetValues(1));

            widget.DeleteAssociationCommand.Execute(null);
            Assert.Empty(map.ParametersAssociations);
            Assert.False(widget.IsValueMappingAvailable);
        }

        [Fact]
        public void Widget_SwitchingFromAggregationToTimeline_ShowsTheTimeSteps()
        {
            var map = new ValueMap();
            var parameters = new ValueMappingParameters(Table());
            parameters.ValuePreFilter = parameters.RegisteredValuePrefilters.First(x => x is AveragePrefilter);
            map.ParametersAssociations.Add(new ValueMappingAssociation("Demand", parameters));
            var widget = new ValueMappingWidgetVM(new ServicesProvider(), map);

            var timeline = (TimelinePrefilterVM)widget.Prefilters.Single(x => x is TimelinePrefilterVM);
            widget.ValuePrefilterVM = timeline;
            Assert.True(widget.IsTimelineAvailable);
            Assert.Equal(new[] { "t0", "t1", "t2" }, timeline.Headers);
        }

        [Fact]
        public void Timeline_NewHeadersKeepAValidTimeStep()
        {
            // the time step combo box clears its selection (Current = -1) while its items are replaced
            var timeline = new TimelinePrefilter();
            timeline.DerivedParameters.PropertyChanged += (s, e) => { if (e.PropertyName == "Headers") timeline.DerivedParameters.Current = -1; };
            timeline.SetRange(new List<string> { "t0", "t1" });
            Assert.Equal(5.0, timeline.Filter(new[] { 5.0, 6.0 }));
        }

        [Fact]
        public void MarkerMaps_InterpolateOrHoldTheThresholdColour()
        {
            var markers = new MarkerColorMapParameters(new[] { new ColorMapMarker(10, 0xFF000000), new ColorMapMarker(0, 0xFF0000FF), new ColorMapMarker(20, 0x00FFFFFF) });
            var gradient = new MultiLinearGradientColorMap(markers);
            var threshold = new MultiThresholdColorMap(markers);

            Assert.Equal(0xFF0000FFu, gradient.MapArgb(-5));
            Assert.Equal(0xFF000080u, gradient.MapArgb(5));
            Assert.Equal(0x80808080u, gradient.MapArgb(15));
            Assert.Equal(0x00FFFFFFu, gradient.MapArgb(99));

            Assert.Equal(0xFF0000FFu, threshold.MapArgb(-5));
            Assert.Equal(0xFF0000FFu, threshold.MapArgb(9.9));
            Assert.Equal(0xFF000000u, threshold.MapArgb(10));
            Assert.Equal(0x00FFFFFFu, threshold.MapArgb(20));

            // changing a marker is a change of the map
            int changes = 0;
            gradient.ColorMapParametersChanged += (s, e) => changes++;
            markers.Markers[1].Value = -10;
            Assert.Equal(1, changes);
        }

        [Fact]
        public void ValueMap_KeepsTheActiveAssociationInsideTheList()
        {
            var map = new ValueMap();
            int changes = 0;
            map.ValueMappingChanged += (s, e) => changes++;
            var first = new ValueMappingAssociation("A", new ValueMappingParameters(Table()));
            var second = new ValueMappingAssociation("B", new ValueMappingParameters(Table()));

            map.ParametersAssociations.Add(first);
            Assert.Same(first, map.ActiveParametersAssociation);
            map.ParametersAssociations.Add(second);
            map.ActiveParametersAssociationIndex = 1;

            // only settings of the active association count as changes of the map
            changes = 0;
            first.Parameters.ComponentIndexUsage = ComponentIndexUsage.LinkedRow;
            Assert.Equal(0, changes);
            second.Parameters.ComponentIndexUsage = ComponentIndexUsage.LinkedRow;
            Assert.Equal(1, changes);

            map.ParametersAssociations.Remove(second);
            Assert.Same(first, map.ActiveParametersAssociation);
            map.ParametersAssociations.Remove(first);
            Assert.Equal(-1, map.ActiveParametersAssociationIndex);
            Assert.Null(map.ActiveParametersAssociation);
        }
    }
}
