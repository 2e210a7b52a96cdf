using ParameterStructure.Values;
using static ParameterStructure.Values.MultiValueBigTable;
using static ParameterStructure.Values.MultiValueFunction;
using static ParameterStructure.Values.MultiValueTable;

namespace ComponentBuilder.ViewNEW.Components.ValuePointer
{
    /// <summary>
    /// A factory creating the <see cref="BaseMVPointerVM"/> belonging to the specified pointer
    /// </summary>
    public static class ValuePointerVMFactory
    {
        /// <summary>
        /// Creates the <see cref="BaseMVPointerVM"/> belonging to the specified pointer
        /// </summary>
        /// <param name="pointer">The pointer for which the ViewModel should be created</param>
        /// <returns></returns>
        public static BaseMVPointerVM Create(MultiValuePointer pointer)
        {
            // Only table, big table and function pointers have a ViewModel; any other pointer
            // type, and null, yields null, so callers must check the result.
            if (pointer is MultiValueTablePointer tablePointer)
                return new MultiValueTablePointerVM(tablePointer);
            if (pointer is MultiValueBigTablePointer bigtablePointer)
                return new MultiValueBigTablePointerVM(bigtablePointer);
            if (pointer is MultiValueFunctionPointer functionPointer)
                return new MultiValueFunctionPointerVM(functionPointer);
            else
                return null;
        }
    }
}
