using ParameterStructure.Component;
using ParameterStructure.FlowNetworks;
using ParameterStructure.Values;
using SIMULTAN.Project.ManagedData;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using static SIMULTAN.Project.Project;

namespace SIMULTAN.Project.ProjectUtils
{
    /// <summary>
    /// Exchanges parts of a project with files: selected components with their value fields, selected value fields, the
    /// links between parameters and value fields, and lists of the components and value fields for inspection
    /// </summary>
    public static class ProjectExportImport
    {
        private const string ComponentsAndValuesRoot = "ComponentsAndValues";
        private const string RelationshipsRoot = "ValueRelationships";

        #region Components and value fields

        /// <summary>
        /// Writes components (with their sub-components) and the value fields their parameters point into into one file
        /// </summary>
        /// <param name="file">The file (replaced when it exists)</param>
        /// <param name="factory">The factory the components belong to</param>
        public static void SaveSelectiveComponentAndValuesFile(FileInfo file, ComponentFactory factory, IEnumerable<Component> components)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            if (factory == null) throw new ArgumentNullException(nameof(factory));

            var selected = (components ?? Enumerable.Empty<Component>()).Where(x => x != null && x.Factory == factory).ToList();
            var fields = MultiValueFactory.GetUsedValueFields(selected);

            XmlFileIO.Write(file, new XElement(ComponentsAndValuesRoot,
                new XAttribute("Project", factory.GlobalId),
                ValueFieldFileIO.ToXml(fields.OrderBy(x => x.ID)),
                ComponentFileIO.ToXml(selected, Enumerable.Empty<FlowNetwork>())));
        }

        /// <summary>
        /// Adds the components and value fields of a file written by <see cref="SaveSelectiveComponentAndValuesFile"/> to a
        /// project. They get new ids; the parameters point into the added value fields.
        /// </summary>
        /// <param name="project">The open project</param>
        /// <returns>The added top-level components</returns>
        public static List<Component> MergeComponentAndValuesFileWithProject(HierarchicalProject project, FileInfo file)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            var root = XmlFileIO.Read(file, ComponentsAndValuesRoot);
            var data = project.AllProjectDataManagers;
            try
            {
                var fields = ValueFieldFileIO.AddTo(ValueFieldFileIO.FromXml(root.Element(ValueFieldFileIO.RootName) ?? new XElement(ValueFieldFileIO.RootName)), data.ValueManager);
                return ComponentFileIO.FromXml(root.Element(ComponentFileIO.RootName) ?? new XElement(ComponentFileIO.RootName),
                    data.ComponentAndNetworkManager, id => fields.TryGetValue(id, out var field) ? field : null, false);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                throw new ProjectIOException(file.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }
        }

        #endregion

        #region Value fields

        /// <summary>
        /// Writes value fields of a factory into a value field file
        /// </summary>
        /// <param name="file">The file (replaced when it exists)</param>
        /// <param name="factory">The factory the value fields belong to</param>
        /// <param name="fields">The value fields (fields of other factories are left out)</param>
        public static void SaveSelectiveValuesFile(FileInfo file, MultiValueFactory factory, IEnumerable<MultiValue> fields)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            ValueFieldFileIO.Save(file, (fields ?? Enumerable.Empty<MultiValue>()).Where(x => x != null && x.Factory == factory));
        }

        /// <summary>
        /// Adds the value fields of a value field file to a project. A field keeps its id unless it is taken.
        /// </summary>
        /// <param name="project">The open project</param>
        public static List<MultiValue> MergeValuesFileWithProject(HierarchicalProject project, FileInfo file)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            return ValueFieldFileIO.LoadInto(file, project.AllProjectDataManagers.ValueManager).Values.ToList();
        }

        #endregion

        #region Relationships between parameters and value fields

        /// <summary>
        /// Writes which parameter of which component points into which value field, and where
        /// </summary>
        /// <param name="file">The file (replaced when it exists)</param>
        /// <param name="factory">The components</param>
        /// <param name="verbose">True to add the names of components, parameters and value fields (for reading by people)</param>
        public static void ExportAllRelationshipsToValues(FileInfo file, ComponentFactory factory, bool verbose)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            if (factory == null) throw new ArgumentNullException(nameof(factory));

            var root = new XElement(RelationshipsRoot);
            foreach (var component in factory.GetAllComponents())
            {
                foreach (var parameter in component.ContainedParameters.Values.Where(x => x?.MultiValuePointer != null))
                {
                    var relation = new XElement("Relationship",
                        new XAttribute("Component", component.ID.LocalId),
                        new XAttribute("Parameter", parameter.ID),
                        ComponentFileIO.PointerToXml(parameter.MultiValuePointer));
                    if (verbose)
                        relation.Add(new XAttribute("ComponentName", component.Name ?? string.Empty),
                            new XAttribute("ParameterName", parameter.Name ?? string.Empty),
                            new XAttribute("FieldName", parameter.MultiValuePointer.ValueField.Name ?? string.Empty));
                    root.Add(relation);
                }
            }
            XmlFileIO.Write(file, root);
        }

        /// <summary>
        /// Restores the links between parameters and value fields written by <see cref="ExportAllRelationshipsToValues"/>.
        /// Components, parameters and value fields are found by id; parameters that already point into the value field at
        /// the same position, and entries whose component, parameter or value field is missing, are skipped.
        /// </summary>
        /// <param name="project">The open project</param>
        /// <param name="verbose">True to write every entry and what was done with it to the console</param>
        /// <returns>The number of links that were set</returns>
        public static int ImportSomeRelationshipsToValues(HierarchicalProject project, FileInfo file, bool verbose)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            var root = XmlFileIO.Read(file, RelationshipsRoot);
            var data = project.AllProjectDataManagers;

            int count = 0;
            foreach (var relation in root.Elements("Relationship"))
            {
                var pointerElement = relation.Element("Pointer");
                var component = data.ComponentAndNetworkManager.GetByID(XmlFileIO.AttrLong(relation, "Component", -1));
                long parameterId = XmlFileIO.AttrLong(relation, "Parameter", -1);
                var parameter = component?.ContainedParameters.Values.FirstOrDefault(x => x != null && x.ID == parameterId);
                var field = pointerElement == null ? null : data.ValueManager.GetByID(XmlFileIO.AttrLong(pointerElement, "Field", -1));
                var pointer = field == null ? null : ComponentFileIO.PointerFromXml(pointerElement, field);

                string result;
                if (parameter == null || pointer == null)
                    result = "not found";
                else if (parameter.MultiValuePointer != null && parameter.MultiValuePointer.IsSamePointer(pointer))
                    result = "unchanged";
                else
                {
                    parameter.MultiValuePointer = pointer;
                    count++;
                    result = "set";
                }

                if (verbose)
                    Console.WriteLine("{0} / {1} -> {2}: {3}", XmlFileIO.Attr(relation, "ComponentName", XmlFileIO.Attr(relation, "Component")),
                        XmlFileIO.Attr(relation, "ParameterName", XmlFileIO.Attr(relation, "Parameter")),
                        XmlFileIO.Attr(relation, "FieldName", pointerElement == null ? "?" : XmlFileIO.Attr(pointerElement, "Field")), result);
            }
            return count;
        }

        #endregion

        #region Lists

        /// <summary>
        /// Writes a list of all components of a project (tab separated: path, id, slot, visibility, numbers of parameters,
        /// calculations and sub-components)
        /// </summary>
        /// <param name="file">The file (replaced when it exists)</param>
        public static void ExportListOfComponentInfo(HierarchicalProject project, FileInfo file)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (file == null) throw new ArgumentNullException(nameof(file));

            var text = new StringBuilder();
            text.AppendLine("Path\tId\tSlot\tVisibility\tParameters\tCalculations\tSubComponents");
            foreach (var component in project.AllProjectDataManagers.ComponentAndNetworkManager.ComponentRecord)
                AppendComponent(text, component, string.Empty);
            WriteText(file, text.ToString());
        }

        /// <summary>
        /// Writes a list of all value fields of a project (tab separated: id, type, name, units, size and the number of
        /// parameters pointing into the field)
        /// </summary>
        /// <param name="file">The file (replaced when it exists)</param>
        public static void ExportListOfValueInfo(HierarchicalProject project, FileInfo file)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (file == null) throw new ArgumentNullException(nameof(file));

            var data = project.AllProjectDataManagers;
            var usage = data.ComponentAndNetworkManager.GetAllComponents()
                .SelectMany(c => c.ContainedParameters.Values)
                .Where(p => p?.MultiValuePointer?.ValueField != null)
                .GroupBy(p => p.MultiValuePointer.ValueField)
                .ToDictionary(g => g.Key, g => g.Count());

            var text = new StringBuilder();
            text.AppendLine("Id\tType\tName\tUnitX\tUnitY\tUnitZ\tSize\tParameters");
            foreach (var field in data.ValueManager.ValueRecord)
            {
                text.AppendLine(string.Join("\t", field.ID.ToString(CultureInfo.InvariantCulture), field.MVType, field.Name, field.MVUnitX, field.MVUnitY,
                    field.MVUnitZ, SizeOf(field), usage.TryGetValue(field, out var n) ? n.ToString(CultureInfo.InvariantCulture) : "0"));
            }
            WriteText(file, text.ToString());
        }

        private static void AppendComponent(StringBuilder text, Component component, string parentPath)
        {
            if (component == null)
                return;
            var path = string.IsNullOrEmpty(parentPath) ? component.Name : parentPath + "/" + component.Name;
            text.AppendLine(string.Join("\t", path, component.ID.LocalId.ToString(CultureInfo.InvariantCulture), component.CurrentSlot,
                component.Visibility, component.ContainedParameters.Count.ToString(CultureInfo.InvariantCulture),
                component.ContainedCalculations.Count.ToString(CultureInfo.InvariantCulture),
                component.ContainedComponents.Values.Count(x => x != null).ToString(CultureInfo.InvariantCulture)));
            foreach (var child in component.ContainedComponents.Values)
                AppendComponent(text, child, path);
        }

        private static string SizeOf(MultiValue field)
        {
            if (field is MultiValueTable table)
                return string.Format(CultureInfo.InvariantCulture, "{0}x{1}x{2}", table.Count(0), table.Count(1), table.Count(2));
            if (field is MultiValueFunction function)
                return string.Format(CultureInfo.InvariantCulture, "{0} graphs", function.Graphs.Count);
            if (field is MultiValueBigTable bigTable)
                return string.Format(CultureInfo.InvariantCulture, "{0}x{1}", bigTable.Count(0), bigTable.Count(1));
            return string.Empty;
        }

        private static void WriteText(FileInfo file, string text)
        {
            try
            {
                File.WriteAllText(file.FullName, text, new UTF8Encoding(false));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new ProjectIOException(file.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }
        }

        #endregion
    }
}
