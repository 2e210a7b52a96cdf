using ParameterStructure.Values;
using System;
using System.Collections.Generic;

namespace SIMULTAN.UI.Services.GenericWPFService.ValueFieldFilters
{
    /// <summary>
    /// Lets only value fields of the given types pass
    /// </summary>
    public class ValueFieldTypeFilter : IValueFieldFilter
    {
        private HashSet<MultiValueType> types;

        /// <param name="types">The value field types that pass</param>
        public ValueFieldTypeFilter(IEnumerable<MultiValueType> types)
        {
            if (types == null)
                throw new ArgumentNullException(nameof(types));
            this.types = new HashSet<MultiValueType>(types);
        }

        /// <inheritdoc />
        public bool Filter(MultiValue valueField)
        {
            return valueField != null && this.types.Contains(valueField.MVType);
        }
    }
}
