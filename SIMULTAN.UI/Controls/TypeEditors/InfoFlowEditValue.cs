using ParameterStructure.Component;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SIMULTAN.UI.Controls.TypeEditors
{
    /// <summary>
    /// An <see cref="InfoFlow"/> together with the values the user may choose, for the editors of the property editor
    /// </summary>
    public class InfoFlowEditValue
    {
        public InfoFlow Value { get; }

        /// <summary>
        /// The values the user may choose, each once
        /// </summary>
        public IReadOnlyList<InfoFlow> AllowedValues { get; }

        /// <param name="allowedValues">The values the user may choose; null allows all values</param>
        public InfoFlowEditValue(InfoFlow value, IEnumerable<InfoFlow> allowedValues = null)
        {
            this.Value = value;
            this.AllowedValues = (allowedValues ?? Enum.GetValues(typeof(InfoFlow)).Cast<InfoFlow>()).Distinct().ToList();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.Value.ToString();
        }
    }
}
