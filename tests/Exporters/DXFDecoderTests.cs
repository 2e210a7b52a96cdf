using System.Text;
using ParameterStructure.Component;
using ParameterStructure.DXF;
using ParameterStructure.EXCEL;
using ParameterStructure.Parameter;
using ParameterStructure.Values;
using Xunit;
using ParameterType = ParameterStructure.Parameter.Parameter;

namespace Tests.Exporters
{
    /// <summary>
    /// Reading back the parameter records and Excel tool libraries that the program exports
    /// </summary>
    public class DXFDecoderTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "dxfdecoder-" + Guid.NewGuid().ToString("N") + ".padxf");

        public void Dispose()
        {
            File.Delete(this.file);
        }

        [Fact]
        public void ParameterRecord_ExportedAndReadBack_IsAddedToTheRecordWithNewIds()
        {
            var values = new MultiValueFactory();
            var table = values.CreateBigTable(null, "T", "-", "-", new[] { new MultiValueBigTableHeader("c", "-") }, null,
                new[] { new[] { 7.5 } });
            var source = new ParameterFactory();
            var a = new ParameterType("Länge", "m", 2.5, -1.0, 10.0, ParameterOperations.EditValue)
            {
                Category = Category.Geometry | Category.Cooling,
                Propagation = InfoFlow.INPUT,
                TextValue = "line 1\nline 2",
            };
            var b = new ParameterType("Q", "W", 0.0, ParameterOperations.All) { MultiValuePointer = table.CreateNewPointer() };
            source.ParameterRecord.Add(a);
            source.ParameterRecord.Add(b);
            // written as the parameter list's export command writes it
            File.WriteAllBytes(this.file, new UTF8Encoding(true).GetBytes(source.ExportRecord(new List<ParameterType> { a, b }, true).ToString()));

            var target = new ParameterFactory();
            var existing = target.CreateParameter();
            var decoder = new DXFDecoder(values, target);
            decoder.LoadFromFile(this.file, false);

            Assert.True(decoder.HasValidData);
            Assert.Equal(3, target.ParameterRecord.Count);
            Assert.Same(existing, target.ParameterRecord[0]);
            var readA = target.ParameterRecord[1];
            Assert.NotEqual(a.ID, readA.ID);
            Assert.Equal(("Länge", "m", 2.5, -1.0, 10.0), (readA.Name, readA.Unit, readA.ValueCurrent, readA.ValueMin, readA.ValueMax));
            Assert.Equal((Category.Geometry | Category.Cooling, InfoFlow.INPUT, ParameterOperations.EditValue), (readA.Category, readA.Propagation, readA.AllowedOperations));
            Assert.Equal("line 1\nline 2", readA.TextValue);
            Assert.Null(readA.MultiValuePointer);
            var readB = target.ParameterRecord[2];
            Assert.Same(table, readB.MultiValuePointer.ValueField);
            Assert.Equal(7.5, readB.ValueCurrent);

            // replacing: the record holds the read parameters only
            decoder.LoadFromFile(this.file, true);
            Assert.Equal(new[] { "Länge", "Q" }, target.ParameterRecord.Select(x => x.Name));
        }

        [Theory]
        [InlineData("0\nSECTION\n2\nEXCEL_TOOLS\n0\nENDSEC\n")]                       // another kind of file
        [InlineData("0\nSECTION\n2\nPARAMETERS\n0\nPARAMETER\n1\nP\n42\nabc\n0\nENDSEC\n")] // no number
        [InlineData("0\nSECTION\n2\nPARAMETERS\n0\nPARAMETER\n1\nP\n")]               // no end
        [InlineData("0\nSECTION\n2\nPARAMETERS\n0\nPARAMETER\n1\n")]                  // code without value
        public void ParameterRecord_BadFile_ThrowsAndLeavesTheRecordUnchanged(string text)
        {
            File.WriteAllText(this.file, text);
            var target = new ParameterFactory();
            target.CreateParameter();
            var decoder = new DXFDecoder(new MultiValueFactory(), target);

            Assert.Throws<FormatException>(() => decoder.LoadFromFile(this.file, true));
            Assert.False(decoder.HasValidData);
            Assert.Single(target.ParameterRecord);
        }

        [Fact]
        public void ExcelToolLibrary_ExportedAndReadBack_RegistersTheTools()
        {
            var source = new ExcelToolFactory();
            source.RegisterTool(new ExcelTool("Cooling", "RunCooling"));
            File.WriteAllText(this.file, source.Export().ToString(), Encoding.UTF8);

            var target = new ExcelToolFactory();
            var old = target.CreateEmpty();
            var decoder = new DXFDecoder(target);
            decoder.LoadFromFile(this.file, false);

            Assert.True(decoder.HasValidData);
            Assert.Equal(2, target.RegisteredTools.Count);
            Assert.Same(old, target.RegisteredTools[0]);
            Assert.Equal(("Cooling", "RunCooling"), (target.RegisteredTools[1].Name, target.RegisteredTools[1].MacroName));

            decoder.LoadFromFile(this.file, true);
            Assert.Equal(new[] { "Cooling" }, target.RegisteredTools.Select(x => x.Name));
        }
    }
}
