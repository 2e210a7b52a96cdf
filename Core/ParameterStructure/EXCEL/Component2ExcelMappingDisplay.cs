using SIMULTAN.Util;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ParameterStructure.EXCEL
{
    using Component = ParameterStructure.Component.Component;

    /// <summary>
    /// One occurrence of a component in the component trees listed for an <see cref="ExcelTool"/>
    /// (see <see cref="ExcelTool.GetMappings"/>), together with the rule the occurrence is mapped to.
    /// The lists are in tree order: each entry is followed by the entries below it, which have a higher <see cref="Level"/>.
    /// </summary>
    public class Component2ExcelMappingDisplay : PropertyChangedBase
    {
        /// <summary>
        /// The component
        /// </summary>
        public Component MappedComponent { get; }

        /// <summary>
        /// Depth of the occurrence below the listed top component (0 for the top component)
        /// </summary>
        public int Level { get; }

        /// <summary>
        /// The rule the occurrence is mapped to, null when it is not mapped
        /// </summary>
        public ExcelMappingNode SelectedRule
        {
            get { return this.selectedRule; }
            set { this.SetProperty(ref this.selectedRule, value); }
        }
        private ExcelMappingNode selectedRule;

        /// <summary>
        /// Whether the entry is highlighted (e.g. as a search result)
        /// </summary>
        public bool IsHiglighted
        {
            get { return this.isHiglighted; }
            set { this.SetProperty(ref this.isHiglighted, value); }
        }
        private bool isHiglighted;

        /// <summary>
        /// Creates a new entry
        /// </summary>
        public Component2ExcelMappingDisplay(Component mappedComponent, int level, ExcelMappingNode selectedRule)
        {
            this.MappedComponent = mappedComponent;
            this.Level = level;
            this.selectedRule = selectedRule;
        }

        /// <summary>
        /// The path of an entry: the local ids of the components from the top component down to the entry's component,
        /// joined by '/' (e.g. "12/15/20"). The path is read from the tree order of the list. It is the key under which
        /// a component stores the rule of an occurrence in <see cref="Component.MappingsPerExcelTool"/>.
        /// </summary>
        /// <param name="displays">The list the entry belongs to</param>
        /// <param name="display">The entry</param>
        /// <returns>The path, empty when the entry is not in the list</returns>
        public static string GetPath(List<Component2ExcelMappingDisplay> displays, Component2ExcelMappingDisplay display)
        {
            var path = new List<long>();
            int index = displays.IndexOf(display);
            if (index < 0)
                return string.Empty;

            path.Add(display.MappedComponent.ID.LocalId);
            int level = display.Level;
            for (int i = index - 1; i >= 0 && level > 0; i--)
            {
                if (displays[i].Level == level - 1)
                {
                    path.Insert(0, displays[i].MappedComponent.ID.LocalId);
                    level--;
                }
            }
            return PathToKey(path);
        }

        /// <summary>
        /// Joins the local ids of a path with '/'
        /// </summary>
        /// <param name="localIds">The local ids, top component first</param>
        public static string PathToKey(IEnumerable<long> localIds)
        {
            return string.Join("/", localIds.Select(x => x.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
