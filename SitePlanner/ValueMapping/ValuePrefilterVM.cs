/*
 * Base for prefilter wrappers, holding the model prefilter and a display name, both fixed at
 * construction. The widget compares ValuePreFilter with the stored prefilter to find the
 * selection.
 */
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;

namespace SitePlanner.ValueMapping
{
    public abstract class ValuePrefilterVM : ViewModelBase
    {
        public string Name { get; private set; }
        public ParameterStructure.SitePlanner.ValueMapping.IValuePrefilter ValuePreFilter { get; private set; }

        public ValuePrefilterVM(ParameterStructure.SitePlanner.ValueMapping.IValuePrefilter valuePreFilter, string name)
        {
            this.ValuePreFilter = valuePreFilter;
            this.Name = name;
        }
    }
}
