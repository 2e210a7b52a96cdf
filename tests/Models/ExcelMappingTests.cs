/*
 * Tests for the Excel tools. An ExcelTool holds input rule trees (ExcelMappingNode), which
 * MapToInput walks over a component tree to produce DataToExcelMapping cells; output rules
 * (ExcelUnmappingRule), which copy values from a result table into parameters; and output range
 * rules. ExcelToolFactory exports tools to text and imports them back. BuildTree gives each test a
 * building with two rooms, Rule makes single-value rules on the Input sheet, and Cells flattens
 * mappings into "column row:value" text, so a whole result compares in one assertion. Further
 * tests cover the tool editor view model, the listing of component-to-rule mappings, the standard
 * workbook importer and pattern matching.
 */
using ComponentBuilder.ViewNEW.ExcelTools.Editing;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using ParameterStructure.Parameter;
using ParameterStructure.Values;
using SIMULTAN.UI.Services;
using Xunit;
using Component = ParameterStructure.Component.Component;
using Parameter = ParameterStructure.Parameter.Parameter;

namespace Tests.Models
{
    /// <summary>
    /// Excel tools: rule trees writing a component tree into sheet ranges, output rules pointing parameters at the
    /// values read back, and the library text the tools are saved in.
    /// </summary>
    public class ExcelMappingTests
    {
        /// <summary>
        /// Building (Height) with the rooms Room1 (Area 12, Result) and Room2 (Area 20, Result)
        /// </summary>
        private static Component BuildTree(out ComponentFactory components)
        {
            // The factory is handed out so that tests can pass it to unmapping, to the import's
            // RestoreDependencies and to the editor's services.
            components = new ComponentFactory(ComponentManagerType.Admin);
            var building = components.CreateEmptyComponent(true, true, null);
            building.Name = "Building";
            AddParameter(building, "Height", 3.5);
            foreach (var (name, area) in new[] { ("Room1", 12.0), ("Room2", 20.0) })
            {
                var room = components.CreateEmptyComponent(false, true, null);
                room.Name = name;
                AddParameter(room, "Area", area);
                AddParameter(room, "Result", 0);
                // The rooms are stored under the slot keys Room1_01 and Room2_01.
                building.ContainedComponents.Add(name + "_01", room);
            }
            return building;
        }

        private static Parameter AddParameter(Component component, string name, double value)
        {
            var parameter = new Parameter(name, "-", value, ParameterOperations.All);
            // Parameters are keyed by their own ID.
            component.ContainedParameters.Add(parameter.ID, parameter);
            return parameter;
        }

        /// <summary>
        /// Creates a single-value rule on the Input sheet that reads one property of the given
        /// type. The patterns restrict which components or parameters it applies to, and the
        /// offsets place its cell relative to the parent's cell.
        /// </summary>
        private static ExcelMappingNode Rule(ExcelMappingNode parent, MappingSubject subject, TraversalStrategy strategy, string property, Type type,
            int offsetColumns, int offsetRows, params (string, object)[] patterns)
        {
            return new ExcelMappingNode(parent, property, "Input", subject, new[] { new KeyValuePair<string, Type>(property, type) },
                ExcelMappingRange.SingleValue, true, patterns, offsetColumns, offsetRows, 0, 1, strategy, true);
        }

        private static string Cells(IEnumerable<DataToExcelMapping> mappings)
        {
            // Writes each mapping as column, row, a colon and the first text cell, or the first
            // number when there is no text. For example, "32:12" is column 3, row 2 holding 12.
            // The invariant culture keeps decimals written with a point.
            return string.Join(" ", mappings.Select(m => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}:{2}", m.Column, m.Row,
                m.TextData != null ? m.TextData[0][0] : m.NumericData[0][0].ToString(System.Globalization.CultureInfo.InvariantCulture))));
        }

        [Fact]
        public void MapToInput_WritesTheTreeWithOffsetsPatternsAndRepeatedApplications()
        {
            var building = BuildTree(out _);
            // The root writes the building's name. The child rule applies to the building's
            // children one column and one row further, and its own child writes the Area parameter
            // one more column to the right.
            var root = Rule(null, MappingSubject.Component, TraversalStrategy.None, "Name", typeof(string), 0, 0);
            var rooms = Rule(root, MappingSubject.Component, TraversalStrategy.Children, "Name", typeof(string), 1, 1);
            Rule(rooms, MappingSubject.Parameter, TraversalStrategy.None, "ValueCurrent", typeof(double), 1, 0, ("Name", "Area"));
            // 8 and 2 are the maximum level and reference level, as the import test reads them
            // back.
            var tool = new ExcelTool("Tool", "Run", 8, 2, new[] { root }, null, null);

            // The second pair uses InputRules[0], which the import test shows to be a "nothing"
            // rule placed ahead of the given roots. It adds no cells, since only one set of names
            // appears below.
            var data = tool.MapToInput(new List<KeyValuePair<Component, ExcelMappingNode>>
            {
                new KeyValuePair<Component, ExcelMappingNode>(building, root),
                new KeyValuePair<Component, ExcelMappingNode>(building, tool.InputRules[0]),
            }, out var trace);

            // column, row: value. Each room takes the next row below the building's name, its area the next column.
            Assert.Equal("11:Building 22:Room1 32:12 23:Room2 33:20", Cells(data));
            Assert.All(data, m => Assert.Equal("Input", m.SheetName));
            // The trace records the Result parameters, which the Area pattern filters out, as
            // involved elements with a note that mentions patterns.
            Assert.Contains(trace.Trace, t => t.ElementName == "Result" && t.IsElementInvolved && t.TraversedElementInfo.Contains("patterns"));

            // a second application of the root rule goes one row further down, its children move along;
            // an inactive rule writes nothing
            rooms.Children[0].NodeIsActive = false;
            // With the Area rule inactive, only names are written. The second application starts
            // one row lower (12:Building), and its rooms follow at rows 3 and 4.
            data = tool.MapToInput(Enumerable.Repeat(new KeyValuePair<Component, ExcelMappingNode>(building, root), 2).ToList(), out _);
            Assert.Equal("11:Building 22:Room1 23:Room2 12:Building 23:Room1 24:Room2", Cells(data));
        }

        [Fact]
        public void MapToInput_WritesVectorsAndListsAsCellLines()
        {
            var building = BuildTree(out _);
            // A list-subject rule with a column offset of 2 and no properties.
            var list = new ExcelMappingNode(null, "List", "S", MappingSubject.List, null, ExcelMappingRange.SingleValue, false, null,
                2, 0, 0, 0, TraversalStrategy.None, true);
            // Walks the ancestors of a room and writes two properties, Name and Description.
            var order = new ExcelMappingNode(null, "Ancestors", "S", MappingSubject.Component,
                new[] { new KeyValuePair<string, Type>("Name", typeof(string)), new KeyValuePair<string, Type>("Description", typeof(string)) },
                ExcelMappingRange.SingleValue, false, null, 0, 0, 1, 0, TraversalStrategy.Ancestors, true);
            var tool = new ExcelTool("Tool", "Run", 8, 2, new[] { list, order }, null, null);

            var data = tool.MapToInput(new List<KeyValuePair<Component, ExcelMappingNode>>
            {
                new KeyValuePair<Component, ExcelMappingNode>(building, list),
                new KeyValuePair<Component, ExcelMappingNode>(building.ContainedComponents.Values.First(), order),
            }, out _);

            // One mapping for the list and two for the ancestor's two properties.
            Assert.Equal(3, data.Count);
            // the names of the sub-components go down one column (vertical order)
            Assert.Equal((3, 1, 1, 2), (data[0].Column, data[0].Row, data[0].ColumnCount, data[0].RowCount));
            Assert.Equal(new[] { "Room1", "Room2" }, data[0].TextData.Select(r => r.Single()));
            // the ancestor of the room is the building; vertical order puts its description below its name
            Assert.Equal("11:Building 12:", Cells(data.Skip(1)));
        }

        [Fact]
        public void ChangingTheSubject_StartsTheRuleWithoutTheOldPropertiesAndPatterns()
        {
            // A rule on a component with a string property and a Name pattern, so there is
            // something for the subject change to clear.
            var rule = Rule(null, MappingSubject.Component, TraversalStrategy.None, "CurrentSlot", typeof(string), 0, 0, ("Name", "Building"));
            var changed = new List<string>();
            rule.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Changing the subject clears the properties and the patterns, and raises the
            // Properties change before the Subject change.
            rule.Subject = MappingSubject.Parameter;

            // the rule editor takes the properties offered for the new subject from the Properties change
            Assert.Equal(new[] { "Properties", "Subject" }, changed);
            Assert.Empty(rule.Properties);
            Assert.Empty(rule.PatternsToMatchInProperty);
        }

        [Fact]
        public void GetMappings_ListsTheTreeWithPaths_UpToTheLevelAndCountLimits()
        {
            var building = BuildTree(out _);
            // Default_Rule(null) gives the tool a single input rule with no parent, enough for the
            // mappings to be listed.
            var tool = new ExcelTool("Tool", "Run", 8, 2, new[] { ExcelMappingNode.Default_Rule(null) }, null, null);
            var room2 = building.ContainedComponents.Values.Last();

            // A level limit of 1 lists the building at level 0 and both rooms at level 1, within
            // the count limit long.MaxValue.
            var (all, cut) = tool.GetMappings(new List<Component> { building }, 1, 0, long.MaxValue);
            Assert.False(cut);
            Assert.Equal(new[] { 0, 1, 1 }, all.Select(x => x.Level));
            // GetPath joins local IDs from the root down with slashes, so the third row, Room2,
            // gives building/room2.
            Assert.Equal(building.ID.LocalId + "/" + room2.ID.LocalId, Component2ExcelMappingDisplay.GetPath(all, all[2]));

            (all, cut) = tool.GetMappings(new List<Component> { building }, 0, 0, long.MaxValue);
            // A level limit of 0 keeps only the building.
            Assert.Single(all);
            (all, cut) = tool.GetMappings(new List<Component> { building }, 1, 0, 2);
            // A count limit of 2 cuts the three rows to two and sets the cut flag.
            Assert.True(cut);
            Assert.Equal(2, all.Count);
        }

        [Fact]
        public void RenamingAToolInItsEditor_KeepsTheComponentsMappings()
        {
            var building = BuildTree(out var components);
            var tool = new ExcelTool("Tool", "Run");
            var rule = ExcelMappingNode.Default_Rule(null);
            var rows = tool.GetMappings(new List<Component> { building }, 0, 0, long.MaxValue).mappings;
            // The building's mapping to the rule is stored under the path of its row.
            ComponentMapping.AddComponent2ExcelMappingRule(building, Component2ExcelMappingDisplay.GetPath(rows, rows[0]), tool, rule, true);
            var services = new ServicesProvider();
            services.AddService(components);

            // Renaming through the editor must leave the building mapped to the same rule object.
            // The component factory reaches the editor through the services provider.
            new ExcelToolsEditWidgetVM(tool, services).Name = "Renamed";
            Assert.Same(rule, tool.GetMappings(new List<Component> { building }, 0, 0, long.MaxValue).mappings[0].SelectedRule);
        }

        [Fact]
        public void AClosedEditor_NoLongerFollowsTheToolsRangeRules()
        {
            var tool = new ExcelTool("Tool", "Run");
            var editor = new ExcelToolsEditWidgetVM(tool, new ServicesProvider());

            // After OnClosing, changes to the tool's OutputRangeRules no longer reach the editor's
            // RangeRules.
            editor.OnClosing();
            tool.OutputRangeRules.Add(new KeyValuePair<DataToExcelMapping, Type>(new DataToExcelMapping("Output", 1, 1, 2, 1), typeof(string)));
            tool.OutputRangeRules.Add(new KeyValuePair<DataToExcelMapping, Type>(new DataToExcelMapping("Output", 1, 2, 2, 3), typeof(double)));

            Assert.Empty(editor.RangeRules);
        }

        [Fact]
        public void Unmapping_PointsTheTargetParametersAtTheResultCell()
        {
            var building = BuildTree(out var components);
            var table = new MultiValueBigTable("Results", "-", "-",
                new[] { new MultiValueBigTableHeader("A", "-"), new MultiValueBigTableHeader("B", "-") },
                new[] { new MultiValueBigTableHeader("0", "-"), new MultiValueBigTableHeader("1", "-") },
                new[] { new[] { 1.0, 2.0 }, new[] { 3.0, 4.0 } });

            // by filter: all "Result" parameters of the rooms point at column 1, row 1
            var byFilter = new ExcelUnmappingRule("Out", new DataToExcelMapping("Output", 1, 5, 2, 2), true,
                new[] { ("Name", (object)"Room*") }, new[] { ("Name", (object)"Result") }, null, 1, 1);
            // The filters pick components named Room* and, within them, parameters named Result,
            // which gives the two Result parameters.
            var targets = byFilter.UnmappingTargets(components).ToList();
            Assert.Equal(2, targets.Count);
            byFilter.ApplyUnmapping(table, components);
            // Target column 1 and row 1 pick 4.0, the second value of the table's second row.
            Assert.All(targets, p => Assert.Equal(4.0, p.MultiValuePointer.GetValue()));

            // a single target; a cell outside the table leaves the parameter alone
            var height = building.ContainedParameters.Values.Single();
            // A single target parameter with no filters. Column 0, row 1 gives 3.0.
            var single = new ExcelUnmappingRule("Out", new DataToExcelMapping("Output", 1, 5, 2, 2), false, null, null, height, 0, 1);
            Assert.Equal(new[] { height }, single.UnmappingTargets(components));
            single.ApplyUnmapping(table, components);
            Assert.Equal(3.0, height.MultiValuePointer.GetValue());

            // Column 2 lies beyond the table's two columns, so the parameter keeps its very same
            // pointer object.
            var outside = new ExcelUnmappingRule("Out", new DataToExcelMapping("Output", 1, 5, 2, 2), false, null, null, height, 2, 0);
            var before = height.MultiValuePointer;
            outside.ApplyUnmapping(table, components);
            Assert.Same(before, height.MultiValuePointer);
        }

        [Fact]
        public void ExportImport_RestoresRulesPatternsRangesAndTargets()
        {
            var building = BuildTree(out var components);
            var height = building.ContainedParameters.Values.Single();
            // The patterns mix a wildcard text with an enum value, so both kinds must survive the
            // text format.
            var root = Rule(null, MappingSubject.Component, TraversalStrategy.None, "Name", typeof(string), 2, 3,
                ("Name", "Bui*"), ("Category", Category.NoNe));
            Rule(root, MappingSubject.Parameter, TraversalStrategy.None, "ValueCurrent", typeof(double), 1, 0, ("ValueCurrent", 3.5), ("IsAutomaticallyGenerated", false));
            // The newline in the name and the space in the sheet name test the escaping of texts.
            var output = new ExcelUnmappingRule("Out\nput", new DataToExcelMapping("Sheet 2", 4, 5, 6, 7), false, null, new[] { ("Name", (object)"x") }, height, 2, 3);
            var tool = new ExcelTool("T1", "Macro", 5, 1, new[] { root }, new[] { output },
                new[] { new KeyValuePair<DataToExcelMapping, Type>(new DataToExcelMapping("R", 1, 2, 3, 4), typeof(string)) });
            var exporter = new ExcelToolFactory();
            exporter.RegisterTool(tool);

            var importer = new ExcelToolFactory();
            // The tool is exported to text and imported into a fresh factory. RestoreDependencies
            // then resolves the output rule's target against the components, so it becomes the
            // same parameter instance.
            var read = importer.Import(exporter.Export().ToString()).Single();
            importer.RestoreDependencies(components);

            Assert.Same(read, importer.RegisteredTools.Single());
            Assert.Equal(("T1", "Macro", 5, 1), (read.Name, read.MacroName, read.MaxLevel, read.MaxRefLevel));
            // The imported tool again begins with a nothing rule, so the original root is at index
            // 1.
            Assert.True(ExcelMappingNode.IsNothing(read.InputRules[0]));
            var readRoot = read.InputRules[1];
            Assert.Equal((2, 3, MappingSubject.Component), (readRoot.OffsetFromParentColumns, readRoot.OffsetFromParentRows, readRoot.Subject));
            Assert.Equal(root.PatternsToMatchInProperty, readRoot.PatternsToMatchInProperty);
            Assert.Equal(root.Children[0].PatternsToMatchInProperty, readRoot.Children.Single().PatternsToMatchInProperty);
            Assert.Equal(typeof(double), readRoot.Children[0].Properties["ValueCurrent"]);

            var readOutput = read.OutputRules.Single();
            Assert.Equal("Out\nput", readOutput.NodeName);
            Assert.Same(height, readOutput.TargetParameter);
            Assert.Equal(("Sheet 2", 4, 5, 6, 7), (readOutput.ExcelData.SheetName, readOutput.ExcelData.Column, readOutput.ExcelData.Row,
                readOutput.ExcelData.ColumnCount, readOutput.ExcelData.RowCount));
            Assert.Equal((2, 3), (readOutput.TargetColumn, readOutput.TargetRow));
            Assert.Equal(typeof(string), read.OutputRangeRules.Single().Value);

            // A text whose section is not an Excel tool section throws FormatException.
            Assert.Throws<FormatException>(() => importer.Import("0\nSECTION\n2\nOTHER\n"));
        }

        [Fact]
        public void StandardImporter_ReadsTheFirstSheetIntoABigTable()
        {
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "models2-import-" + Guid.NewGuid() + ".xlsx"));
            try
            {
                // The workbook is written by hand as zipped XML parts: the workbook, its
                // relationships, the shared strings and one sheet named Data.
                using (var zip = new System.IO.Compression.ZipArchive(file.Create(), System.IO.Compression.ZipArchiveMode.Create))
                {
                    void Part(string path, string xml)
                    {
                        using (var w = new StreamWriter(zip.CreateEntry(path).Open()))
                            w.Write(xml);
                    }
                    const string ns = "xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"";
                    Part("xl/workbook.xml", "<workbook " + ns + " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" +
                        "<sheets><sheet name=\"Data\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                    Part("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                        "<Relationship Id=\"rId1\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                    Part("xl/sharedStrings.xml", "<sst " + ns + "><si><t>Name</t></si><si><t>Heat</t></si><si><t>Room1</t></si></sst>");
                    // Row 1 holds headers (shared Name and Heat, inline Cold). Rows 2 and 3 begin
                    // with a row name (shared Room1, str Room2) followed by numbers, and C2 is
                    // absent.
                    Part("xl/worksheets/sheet1.xml", "<worksheet " + ns + "><sheetData>" +
                        "<row r=\"1\"><c r=\"A1\" t=\"s\"><v>0</v></c><c r=\"B1\" t=\"s\"><v>1</v></c><c r=\"C1\" t=\"inlineStr\"><is><t>Cold</t></is></c></row>" +
                        "<row r=\"2\"><c r=\"A2\" t=\"s\"><v>2</v></c><c r=\"B2\"><v>1.5</v></c></row>" +
                        "<row r=\"3\"><c r=\"A3\" t=\"str\"><v>Room2</v></c><c r=\"B3\"><v>2</v></c><c r=\"C3\"><v>-4</v></c></row>" +
                        "</sheetData></worksheet>");
                }

                var values = new MultiValueFactory();
                // With row names, A1 is dropped, B1 and C1 become column headers, column A gives
                // the row names, and the missing C2 reads as 0.
                var table = new ExcelStandardImporter().ImportBigTableWNamesFromFile(null, file, values);

                // The imported table is also registered in the value factory that was passed in.
                Assert.Contains(table, values.ValueRecord);
                Assert.Equal(new[] { "Heat", "Cold" }, table.ColumnHeaders.Select(x => x.Name));
                Assert.Equal(new[] { "Room1", "Room2" }, table.RowHeaders.Select(x => x.Name));
                Assert.Equal(new[] { 1.5, 0.0, 2.0, -4.0 }, new[] { table[0, 0], table[0, 1], table[1, 0], table[1, 1] });

                // without row names the first column holds values as well
                table = new ExcelStandardImporter().ImportBigTableFromFile(null, file, values);
                // Without row names, column A becomes a third column, and the text Room2 at its
                // second data row reads as 0.
                Assert.Equal(3, table.ColumnHeaders.Count);
                Assert.Equal(0.0, table[1, 0]);
            }
            finally
            {
                file.Delete();
            }
        }

        [Fact]
        public void Patterns_MatchTextWildcardsSlotsNumbersAndFlags()
        {
            // The parameter carries two category flags and the MIXED propagation, so flag and enum
            // patterns can be tested against it.
            var wall = new Parameter("Wall_01", "-", 2, ParameterOperations.All) { Category = Category.Heating | Category.Cooling, Propagation = InfoFlow.MIXED };
            bool Matches(string property, object pattern) => ExcelPatternMatching.Matches(wall, new[] { (property, pattern) });

            // Wall matches the name Wall_01 while the prefix Wal does not, and the wildcard W*_01
            // matches it too.
            Assert.True(Matches("Name", "Wall"));
            Assert.False(Matches("Name", "Wal"));
            Assert.True(Matches("Name", "W*_01"));
            // An empty text pattern matches any name.
            Assert.True(Matches("Name", ""));
            Assert.True(Matches("ValueCurrent", 2));
            // A number pattern does not match a text property.
            Assert.False(Matches("Name", 2));
            // A flag pattern matches only when all its flags are set: Cooling is set, but Cooling
            // together with Geometry is not.
            Assert.True(Matches("Category", Category.Cooling));
            Assert.False(Matches("Category", Category.Cooling | Category.Geometry));
            // an undefined (0) enum pattern restricts nothing; other enums match equal values
            Assert.True(Matches("Propagation", InfoFlow.Undefined));
            Assert.False(Matches("Propagation", InfoFlow.Output));
            // A property the parameter does not have never matches, even with an empty pattern.
            Assert.False(Matches("NoSuchProperty", ""));
        }
    }
}
