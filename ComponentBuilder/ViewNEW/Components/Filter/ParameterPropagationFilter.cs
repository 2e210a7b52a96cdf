/*
 * Matches parameters whose Propagation equals the InfoFlow value given at construction; a null
 * parameter never matches.
 */
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using SIMULTAN.UI.Filters;

namespace ComponentBuilder.ViewNEW.Components.Filter
{
    public class ParameterPropagationFilter : BaseFilter<ParameterStructure.Parameter.Parameter>
    {
        private InfoFlow expected;

        public ParameterPropagationFilter(InfoFlow expected)
        {
            this.expected = expected;
        }

        /// <summary>
        /// For example, a filter built with InfoFlow.Input rejects a parameter with any other
        /// propagation.
        /// </summary>
        protected override bool IsMatchInternal(Parameter item)
        {
            if (item == null)
                return false;

            return item.Propagation == this.expected;
        }
    }
}
