/*
 * Base for color map wrappers, storing the model map and its display name once at construction.
 * ValueMappingWidgetVM compares ValueToColorMap with the association's stored map to select and
 * write back.
 */
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;

namespace SitePlanner.ValueMapping
{
    public abstract class ValueToColorMapVM : ViewModelBase
    {
        public string Name { get; private set; }
        public ParameterStructure.SitePlanner.ValueMapping.IValueToColorMap ValueToColorMap { get; private set; }

        public ValueToColorMapVM(ParameterStructure.SitePlanner.ValueMapping.IValueToColorMap valueToColorMap, string name)
        {
            this.ValueToColorMap = valueToColorMap;
            this.Name = name;
        }
    }
}
