/*
 * Checks the component property editor's view models. Each test drives them through the same calls
 * the editor controls make: looking up the compiled template resources, dropping parameters onto
 * calculation symbols and then running the calculation chain, dropping a value field onto a
 * parameter that has no component, and replacing editor item groups. Root, Param, NewFactory,
 * Admin and Guest come from the static import of ComponentTestData. The tests share no state, and
 * each builds its own users manager.
 */
using ComponentBuilder.ViewNEW.Components.Calculations;
using ComponentBuilder.ViewNEW.Components.Parameters;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using ParameterStructure.Values;
using System.Resources;
using System.Text;
using Xunit;
using static Tests.Components.ComponentTestData;

namespace Tests.App.Components
{
    /// <summary>
    /// The property editor of components and calculations: its template dictionaries, and the symbols of a calculation,
    /// to which parameters are bound by dropping them onto a symbol while the symbol is not read-only
    /// </summary>
    public class PropertyEditorTests
    {
        [Fact]
        public void TemplateDictionaries_AreBuiltUnderTheResourceNamesTheirCallersUse()
        {
            // The EditorTemplate attributes name .../ViewNEW/Components/PropertyEditorTemplates.xaml and
            // .../ViewNEW/ExcelTools/Editing/PropertyEditorTemplates.xaml
            var assembly = typeof(InputParameterPropertyVM).Assembly;
            // WPF compiles XAML pages into the manifest resource "<assembly name>.g.resources",
            // stored under lowercased relative paths with a .baml extension, so a renamed or moved
            // template file changes these keys.
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("ComponentBuilder.g.resources")))
            {
                // GetResourceData throws when the name is absent, so a wrong path fails the test
                // here rather than at the Contains checks.
                reader.GetResourceData("viewnew/components/propertyeditortemplates.baml", out _, out byte[] components);
                reader.GetResourceData("viewnew/exceltools/editing/propertyeditortemplates.baml", out _, out byte[] excel);

                // The test relies on the template keys appearing as readable text inside the BAML
                // bytes.
                Assert.Contains("EditorTemplate_InputParameter", Encoding.UTF8.GetString(components));
                Assert.Contains("EditorTemplate_RowColumnIndex", Encoding.UTF8.GetString(excel));
            }
        }

        [Fact]
        public void SymbolsOfAWritableComponent_AreBound_AndCalculateGivesTheResult()
        {
            // a = 2, b = 3 and area = 0 are parameters of one root component, and the calculation
            // created next targets area.
            var building = Root(NewFactory(), "Building");
            var a = Param(building, "a", 2.0);
            var b = Param(building, "b", 3.0);
            var area = Param(building, "area", 0.0);
            var calculation = ComponentCalculations.CreateEmptyCalculation(building, "area", Admin);
            // The new calculation has the unbound symbols x, y and out01
            calculation.Expression = "x * y";
            var users = new UsersManager { CurrentUser = Admin };

            // The symbol order lines up with the parameters array: x gets a, y gets b and the
            // return symbol out01 gets area.
            var symbols = new BaseCalculationParameterPropertyVM[]
            {
                new InputParameterPropertyVM(calculation, "x", null, users),
                new InputParameterPropertyVM(calculation, "y", null, users),
                new ReturnParameterPropertyVM(calculation, "out01", 0, null, users),
            };
            var parameters = new[] { a, b, area };
            for (int i = 0; i < symbols.Length; i++)
            {
                // What the editor control does on a drop
                Assert.False(symbols[i].IsReadOnly);
                // The drop is only performed after CanAssignParameter accepts it, matching the
                // control's own check before assigning.
                Assert.True(symbols[i].CanAssignParameter(parameters[i], out _));
                symbols[i].AssignParameter(parameters[i]);
            }

            // Once bound, running the chains evaluates x * y with x = 2 and y = 3, writing 6 into
            // area; the returned collection is expected to be empty.
            Assert.Empty(ComponentCalculations.ExecuteAllCalculationChains(building, true));
            Assert.Equal(6.0, area.ValueCurrent);
        }

        [Fact]
        public void ValueField_DroppedOnAParameterOfTheParameterList_BecomesItsPointer()
        {
            // A parameter of the parameter list belongs to no component
            var parameter = new Parameter("d", "m", 0.0, ParameterOperations.All);
            // The field's values are 4 and 5; its content does not matter here, only that a field
            // exists to point at.
            var field = new MultiValueFactory().CreateValueTable(null, new List<double> { 0, 1 }, "m", new List<double> { 0 }, "-",
                new List<double> { 0 }, "-", new List<double> { 4, 5 }, true, "Field");
            // A Guest user is enough for this drop, since the parameter belongs to no component.
            var value = new ParameterValuePropertyVM(parameter, null, new UsersManager { CurrentUser = Guest });

            // What the value editor does on a drop
            Assert.True(value.CanAssignValueField());
            value.AssignValueField(field);

            // After the drop, the parameter's pointer refers to the dropped field and its plain
            // value is shown as read-only.
            Assert.Same(field, parameter.MultiValuePointer.ValueField);
            Assert.True(value.IsValueReadonly);
        }

        [Fact]
        public void PointerParameters_CannotBeCreatedForAParameterOfTheParameterList()
        {
            var parameter = new Parameter("d", "m", 0.0, ParameterOperations.All);
            parameter.MultiValuePointer = new MultiValueFactory().CreateValueTable(null, new List<double> { 0, 1 }, "m", new List<double> { 0 }, "-",
                new List<double> { 0 }, "-", new List<double> { 4, 5 }, true, "Field").CreateNewPointer();
            // The pointer here comes from CreateNewPointer on a fresh table, so the parameter
            // already has a value field.
            var vm = new ParameterPropertyVM(parameter, false, null, new UsersManager { CurrentUser = Guest });

            // The offset parameters go into the parameter's component, which it lacks
            Assert.True(vm.ResetCommand.CanExecute(null));
            // Reset stays available, while creating parameters is refused because there is no
            // owning component to receive them.
            Assert.False(vm.CreateParametersCommand.CanExecute(null));
        }
        /// <summary>
        /// Records Dispose calls so the test can see which replaced items the editor disposed.
        /// </summary>
        private class DisposableItem : System.IDisposable
        {
            public bool IsDisposed { get; private set; }
            public void Dispose() => IsDisposed = true;
        }

        [Fact]
        public void Editor_DisposesReplacedGroupsOnlyWhenTheirOwnerHandedThemOver()
        {
            // The Excel tool editor keeps its rule groups (dispose false) and shows them again later
            var editor = new ComponentBuilder.ViewNEW.PropertyEditor.PropertyEditorVM(new SIMULTAN.UI.Services.ServicesProvider());
            var kept = new DisposableItem();
            var handedOver = new DisposableItem();
            // The second argument says whether the editor takes ownership: with false the group is
            // not disposed when the next SetItems replaces it.
            editor.SetItems(new[] { new SIMULTAN.UI.Controls.PropertyEditor.PropertyItemsGroup("kept", "key", new object[] { kept }) }, false);
            editor.SetItems(new[] { new SIMULTAN.UI.Controls.PropertyEditor.PropertyItemsGroup("other", "key", new object[] { handedOver }) }, true);
            Assert.False(kept.IsDisposed);

            // The handed-over group from the second call is disposed when the editor's items are
            // cleared.
            editor.ClearItems();
            Assert.True(handedOver.IsDisposed);
        }
    }
}
