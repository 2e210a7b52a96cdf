/*
 * Checks that BulkEditColandRowHeadersDialogVM edits copies of a table's header names and units
 * and writes them into the table only when Edit is called.
 */
using ComponentBuilder.ViewNEW.ValueFields;
using ParameterStructure.Values;
using Xunit;

namespace Tests.App.ValueFields
{
    public class ValueFieldDialogTests
    {
        [Fact]
        public void BulkHeaderEdit_ChangesTheTableOnlyOnEdit()
        {
            var table = new MultiValueBigTable("t", "-", "-",
                new[] { new MultiValueBigTableHeader("c0", "m"), new MultiValueBigTableHeader("c1", "m") },
                new[] { new MultiValueBigTableHeader("r0", "s") },
                new[] { new[] { 1.0, 2.0 } });
            var vm = new BulkEditColandRowHeadersDialogVM(table);

            vm.ColumnHeaders[1].Name = "width";
            vm.ColumnHeaders[1].Unit = "cm";
            vm.RowHeaders[0].Name = "first";
            // Edits on the dialog's headers do not reach the table before Edit.
            Assert.Equal("c1", table.ColumnHeaders[1].Name);

            // Edit writes names and units back; headers left alone keep theirs, and the cell
            // values stay as they were, as the assertion on table[0, 1] shows.
            vm.Edit();

            Assert.Equal(("c0", "m"), (table.ColumnHeaders[0].Name, table.ColumnHeaders[0].Unit));
            Assert.Equal(("width", "cm"), (table.ColumnHeaders[1].Name, table.ColumnHeaders[1].Unit));
            Assert.Equal(("first", "s"), (table.RowHeaders[0].Name, table.RowHeaders[0].Unit));
            Assert.Equal(2.0, table[0, 1]);
        }
    }
}
