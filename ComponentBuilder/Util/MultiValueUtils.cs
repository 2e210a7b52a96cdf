using System;
using ParameterStructure.Parameters;
using SIMULTAN;
using ParameterStructure.Values;
using ParameterStructure.SimObjects;
using ParameterStructure.Parameter;
using SimMultiValue = ParameterStructure.Values.MultiValue;

namespace ComponentBuilder.Util
{
    public class MultiValueUtils
    {
        /// <summary>
        /// Duplicates the given parameter's value pointer, so it points to
        /// a duplicate of its current value field
        /// </summary>
        /// <param name="parameter"></param>
        public static void DuplicateValuePointer(Parameter parameter)
        {
            if (parameter == null) { throw new ArgumentNullException(nameof(parameter)); }
            if (parameter.MultiValuePointer == null) { throw new InvalidOperationException("The parameter does not have a valuepointer"); }

            // The copy is made and registered in the factory before the pointer is replaced, so
            // the parameter never points to a table that has not been added.
            var dup = DuplicateValueField(parameter.MultiValuePointer.ValueField);

            // The new pointer is built from the old one so it keeps the same position, only on the
            // copied table. The original field stays in place.
            parameter.MultiValuePointer = dup.CreateNewPointer(parameter.MultiValuePointer);
        }

        /// <summary>
        /// Copies the given value field and sets naming the copy 'Copy of' plus the original's name
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static SimMultiValue DuplicateValueField(SimMultiValue field)
        {
            if (field == null) { throw new ArgumentNullException(nameof(field)); }

            // Add the clone to the same factory as the original so the copy is part of the same
            // project data.
            var dup = field.Clone();
            dup.Name = string.Format(Lang.CM_MV_COPY_NAME_FORMAT, field.Name);
            field.Factory.Add(dup);
            return dup;
        }
    }
}
