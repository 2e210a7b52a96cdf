/*
 * Exercises the value fields that parameters can read from. A three-axis table is looked up with
 * interpolation or nearest values and with clamping. Pointers into it raise change events and can
 * be shifted by offset parameters, including on a copied component. A big table is checked for
 * replaced data, a function for graph lookup and sampling, and the factory for ids, copies and
 * removal. A CSV export is read back by the importer. Table builds a 2×2×2 grid whose corner
 * values encode their coordinates.
 */
using ParameterStructure.Importer;
using ParameterStructure.SpecializedExporters;
using ParameterStructure.Values;
using Tests.Components;
using Xunit;

namespace Tests.Values
{
    public class ValueFieldTests
    {
        // X {0, 10}, Y {0, 1}, Z {0, 2}; value = x + 100 y + 1000 z at the corners
        private static MultiValueTable Table(bool interpolate)
        {
            // Because x is the innermost loop, x changes fastest in the flat list, then y, then z,
            // giving 0, 10, 100, 110, 2000, 2010, 2100, 2110.
            var values = new List<double>();
            foreach (var z in new[] { 0.0, 2.0 })
                foreach (var y in new[] { 0.0, 1.0 })
                    foreach (var x in new[] { 0.0, 10.0 })
                        values.Add(x + 100 * y + 1000 * z);
            // The three axis arrays each come with a unit string, followed by the flat values and
            // the flag that selects interpolation or nearest lookup.
            return new MultiValueTable(new[] { 0.0, 10.0 }, "m", new[] { 0.0, 1.0 }, "s", new[] { 0.0, 2.0 }, "kg", values, interpolate, "T");
        }

        [Fact]
        public void Table_LookupInterpolatesBetweenAxisValues_AndClampsOutside()
        {
            var table = Table(true);

            // The indexer takes axis positions, not axis values: x position 1 is 10, y position 0
            // is 0 and z position 1 is 2, so the result is 10 + 0 + 2000 = 2010.
            Assert.Equal(2010.0, table[1, 0, 1]);
            // GetValue takes axis values instead; (10, 1, 2) is the far corner, so no
            // interpolation happens.
            Assert.Equal(10 + 100 + 2000, table.GetValue(10, 1, 2), 9);
            // Trilinear: the corner values are linear in x, y and z, so the result is too
            Assert.Equal(2.5 + 100 * 0.25 + 1000 * 1.5, table.GetValue(2.5, 0.25, 1.5), 9);
            // Outside of the axes the first/last axis value is used
            Assert.Equal(10 + 0 + 0, table.GetValue(50, -3, -1), 9);
            // NaN on any axis makes the whole result NaN rather than clamping.
            Assert.True(double.IsNaN(table.GetValue(double.NaN, 0, 0)));

            var nearest = Table(false);
            // Without interpolation each coordinate goes to the nearer axis value: 4.9 goes to 0,
            // 0.4 to 0 and 0.9 to 0, so the corner value is 0.
            Assert.Equal(0.0, nearest.GetValue(4.9, 0.4, 0.9), 9);
            // Just past the midpoints, 5.1 goes to 10, 0.6 to 1 and 1.1 to 2, which gives 2110.
            Assert.Equal(10 + 100 + 2000, nearest.GetValue(5.1, 0.6, 1.1), 9);
        }

        [Fact]
        public void TablePointer_ReadsValueAtItsAddress_AndReportsDataChanges()
        {
            var table = Table(true);
            // The pointer's address is in axis values, and x = 5 lies halfway between 100 and 110,
            // so it reads 105.
            var pointer = new MultiValueTable.MultiValueTablePointer(table, 5, 1, 0);
            Assert.Equal(5 + 100, pointer.GetValue(), 9);

            int changes = 0;
            EventHandler handler = (s, e) => changes++;
            pointer.ValueChanged += handler;
            // Writing one cell raises ValueChanged exactly once. The pointer now interpolates
            // between 100 and 210, which gives 155.
            table[1, 1, 0] = 210;
            Assert.Equal(1, changes);
            Assert.Equal((100 + 210) / 2.0, pointer.GetValue(), 9);
            pointer.ValueChanged -= handler;
            // After the handler is removed, a further write is not counted.
            table[1, 1, 0] = 0;
            Assert.Equal(1, changes);

            // A pointer built from an existing one points at the same address, and IsSamePointer
            // confirms it.
            var moved = table.CreateNewPointer(pointer);
            Assert.True(moved.IsSamePointer(pointer));
            Assert.False(table.CreateNewPointer().IsSamePointer(pointer));
            Assert.Equal(0.0, table.CreateNewPointer().GetValue());

            // Create Pointer Parameters: an offset parameter in the component shifts the address the parameter reads
            var components = ComponentTestData.NewFactory();
            var room = ComponentTestData.Root(components, "Room");
            var d = ComponentTestData.Param(room, "d", 0);
            d.MultiValuePointer = new MultiValueTable.MultiValueTablePointer(table, 0, 0, 0);
            // This adds offset parameters to the component that owns d. Setting the Z offset to 2
            // moves the read from (0,0,0) to z = 2, so d reads 0 + 0 + 2000 = 2000.
            d.MultiValuePointer.CreateValuePointerParameters(ComponentTestData.Admin);
            var offsetZ = room.ContainedParameters.Values.Single(x => x.Name == d.MultiValuePointer.GetOffsetParameterName(d.MultiValuePointer.OffsetAxes[2]));
            offsetZ.ValueCurrent = 2;
            Assert.Equal(2000.0, d.ValueCurrent, 9);
        }

        [Fact]
        public void CopiedPointerParameter_ReadsAndFollowsTheOffsetParametersOfItsNewComponent()
        {
            var components = ComponentTestData.NewFactory();
            var room = ComponentTestData.Root(components, "Room");
            var d = ComponentTestData.Param(room, "d", 0);
            d.MultiValuePointer = new MultiValueTable.MultiValueTablePointer(Table(true), 0, 0, 0);
            d.MultiValuePointer.CreateValuePointerParameters(ComponentTestData.Admin);
            // The Z offset parameter is found here by its literal name, and setting it to 2 makes
            // d read 2000.
            room.ContainedParameters.Values.Single(x => x.Name == "d.OffsetZ").ValueCurrent = 2;

            // The copy's d still reads 2000, and setting the copy's own offset to 1 changes it to
            // 1000. The copied pointer therefore follows the offset parameters of the new
            // component.
            var copy = ParameterStructure.Algorithms.ComponentFactory.ComponentFactoryManagement.CopyComponent(components, room, null, null, false);
            var d2 = copy.ContainedParameters.Values.Single(x => x.Name == "d");
            Assert.Equal(2000.0, d2.ValueCurrent, 9);
            copy.ContainedParameters.Values.Single(x => x.Name == "d.OffsetZ").ValueCurrent = 1;
            Assert.Equal(1000.0, d2.ValueCurrent, 9);
        }

        [Fact]
        public void BigTable_PointerReadsCell_ReplacedDataIsChecked_AndLeavesOldCellsNaN()
        {
            var table = new MultiValueBigTable("B", "x", "y",
                new[] { new MultiValueBigTableHeader("a", "m"), new MultiValueBigTableHeader("b", "kg") },
                new[] { new MultiValueBigTableHeader("r0", ""), new MultiValueBigTableHeader("r1", "") },
                new[] { new[] { 1.0, 2.0 }, new[] { 3.0, 4.0 } });

            // The arguments are row 1, column 0, so the pointer reads 3.0 from the second data
            // array.
            var pointer = new MultiValueBigTable.MultiValueBigTablePointer(table, 1, 0);
            Assert.Equal(3.0, pointer.GetValue());
            Assert.Equal(2, table.Count(0));

            // A single 1×1 data row does not fit two column and two row headers, so it is rejected
            // with ArgumentException.
            Assert.Throws<ArgumentException>(() => table.ReplaceData(table.ColumnHeaders, table.RowHeaders, new[] { new[] { 1.0 } }));

            // Headers and data of matching size replace the whole table, and the count drops to 1.
            table.ReplaceData(new[] { new MultiValueBigTableHeader("c", "") }, new[] { new MultiValueBigTableHeader("s", "") }, new[] { new[] { 7.0 } });
            Assert.Equal(1, table.Count(0));
            Assert.Equal(7.0, table.CreateNewPointer().GetValue());
            // a pointer to a cell that is gone reads NaN
            Assert.True(double.IsNaN(pointer.GetValue()));
        }

        [Fact]
        public void Function_InterpolatesAlongNamedGraph_AndSamplesAtStepsEndingAtMax()
        {
            // g0 rises from 0 to 10 and falls back to 0 over x 0..2. g1 covers only 0.5..1 and
            // sits in layer 1, which Sample filters on below.
            var graphs = new[]
            {
                new MultiValueFunctionGraph("g0", 0, new[] { new MultiValueFunctionPoint(0, 0), new MultiValueFunctionPoint(1, 10), new MultiValueFunctionPoint(2, 0) }),
                new MultiValueFunctionGraph("g1", 1, new[] { new MultiValueFunctionPoint(0.5, 1), new MultiValueFunctionPoint(1, 2) }),
            };
            var function = new MultiValueFunction("F", "m", "W", "K", 0, 0, 2, 10, new[] { 0.0, 5.0 }, graphs);

            // 0.25 lies a quarter of the way from (0,0) to (1,10), giving 2.5; 1.5 lies halfway
            // from (1,10) to (2,0), giving 5.
            Assert.Equal(2.5, function.GetValue("g0", 0.25), 9);
            Assert.Equal(5.0, function.GetValue("g0", 1.5), 9);
            // Unlike the table, a graph is not clamped: 0.25 lies before g1's first point, so the
            // result is NaN, as it is for an unknown graph name.
            Assert.True(double.IsNaN(function.GetValue("g1", 0.25)));
            Assert.True(double.IsNaN(function.GetValue("missing", 1)));

            // 0.75 lies halfway between g1's points (0.5,1) and (1,2), so the pointer reads 1.5.
            var pointer = new MultiValueFunction.MultiValueFunctionPointer(function, "g1", 0.75, 0);
            Assert.Equal(1.5, pointer.GetValue(), 9);

            // the last step is shortened to end at the maximum
            var (rows, names) = function.Sample(0, 1, 0.3);
            Assert.Equal(new[] { "g0", "g1" }, names);
            // Stepping by 0.3 gives x values 0, 0.3, 0.6 and 1, and g0 yields 0, 3, 6 and 10 at
            // those points.
            Assert.Equal(new[] { 0.0, 3.0, 6.0, 10.0 }, rows[0].Select(x => Math.Round(x, 9)));
            // g1 has no value at x = 0, so its first sample is NaN.
            Assert.True(double.IsNaN(rows[1][0]));
            var (_, layer1Names) = function.Sample(0, 1, 0.5, 1);
            Assert.Equal(new[] { "g1" }, layer1Names);
            // A step of 0 is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => function.Sample(0, 1, 0));
        }

        [Fact]
        public void Factory_AddsCopiesFindsAndRemovesFields_WithUniqueIds()
        {
            var factory = new MultiValueFactory();
            var created = factory.CreateValueTable(null, new List<double> { 0, 1 }, "x", new List<double> { 0 }, "y", new List<double> { 0 }, "z",
                new List<double> { 1, 2 }, true, "T");
            var function = new MultiValueFunction("F", "", "", "", 0, 0, 1, 1, new[] { 0.0 }, new MultiValueFunctionGraph[0]);
            factory.Add(function);

            Assert.NotEqual(created.ID, function.ID);
            Assert.Same(function, factory.GetByID(function.ID));

            // CopyRecord registers the copy with a new id, so the factory holds three fields. The
            // copy's data is separate, so the write below leaves the original at 2.
            var copy = (MultiValueTable)factory.CopyRecord(created);
            Assert.Equal(3, factory.ValueRecord.Count);
            Assert.NotEqual(created.ID, copy.ID);
            Assert.Equal(2.0, copy[1, 0, 0]);
            copy[1, 0, 0] = 5;
            Assert.Equal(2.0, created[1, 0, 0]);

            // Remove detaches the field from the factory and makes it unreachable by id, and
            // removing it again returns false.
            Assert.True(factory.Remove(created));
            Assert.Null(created.Factory);
            Assert.Null(factory.GetByID(created.ID));
            Assert.False(factory.Remove(created));

            // Remove Unused keeps a field that a sub-component's parameter points into
            var components = ComponentTestData.NewFactory();
            var wall = ComponentTestData.Child(components, ComponentTestData.Root(components, "Room"), "Wall", "Wall");
            ComponentTestData.Param(wall, "d", 0).MultiValuePointer = copy.CreateNewPointer();
            // RemoveUnused returns the fields it dropped. The copy survives because a parameter of
            // the Wall sub-component points into it, and only the function goes.
            Assert.Equal(new[] { function }, factory.RemoveUnused(components, null));
            Assert.Equal(new MultiValue[] { copy }, factory.ValueRecord);
        }

        [Fact]
        public void BigTableCsv_ExportWritesHeadersUnitsAndValues_AndImportReadsItBack()
        {
            var table = new MultiValueBigTable("B", "", "",
                new[] { new MultiValueBigTableHeader("a", "m"), new MultiValueBigTableHeader("b", "kg") },
                new[] { new MultiValueBigTableHeader("r0", "s"), new MultiValueBigTableHeader("r1", "h") },
                new[] { new[] { 1.5, -2.0 }, new[] { 0.25, 1e6 } });

            // These settings mirror the export below: a ';' delimiter, a ',' decimal separator,
            // and header, unit and row-header rows or columns.
            var settings = new CSVToValueFieldImporterSettings { Name = "I", Delimiter = ";", DecimalSeparator = ",", HasColumnHeaders = true, HasColumnUnits = true, HasRowHeaders = true };
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv"));
            try
            {
                BigTableToCSVExporter.ExportToCSV(table, file.FullName, ";", ",", "", true, true, true, false);
                // The empty first cell of the two header lines is the row-header column. Values
                // use a comma as the decimal separator, and 1e6 is written out in full as 1000000.
                Assert.Equal(new[] { ";a;b", ";m;kg", "r0;1,5;-2", "r1;0,25;1000000" }, File.ReadAllLines(file.FullName));
                var factory = new MultiValueFactory();
                var imported = (MultiValueBigTable)CSVToValueFieldImporter.Import(factory, null, file, settings, out var error);
                Assert.Null(error);
                Assert.Contains(imported, factory.ValueRecord);
                Assert.Equal(new[] { "a", "b" }, imported.ColumnHeaders.Select(x => x.Name));
                Assert.Equal("kg", imported.ColumnHeaders[1].Unit);
                Assert.Equal("r1", imported.RowHeaders[1].Name);
                Assert.Equal(1e6, imported[1, 1]);

                // A cell that is not a number makes Import return null with an error, and the
                // factory still holds only the first import.
                File.WriteAllLines(file.FullName, new[] { ";a;b", ";m;kg", "r0;1,5;x" });
                Assert.Null(CSVToValueFieldImporter.Import(factory, null, file, settings, out error));
                Assert.NotNull(error);
                Assert.Single(factory.ValueRecord);
            }
            finally
            {
                // The temp file is deleted even when an assertion fails.
                file.Delete();
            }
        }
    }
}
