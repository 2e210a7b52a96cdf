/*
 * Converts the components and flow networks of a project, and loose parameter lists, to XML and
 * back. Writing walks each component tree recursively and emits parameters with their value field
 * pointers, calculations, references, geometry instances, Excel and calculator mappings and child
 * slots, then each network with its nodes, sub-networks and edges. Reading runs through one
 * ReadContext per file, which records components and parameters by their file ids and queues
 * closures for anything that points elsewhere. Those closures run in ResolveLinks once every
 * component is read and in the factory, and networks are read last so their content can find
 * components. Excel mappings come back as placeholders until RestoreExcelMappings is called with
 * the loaded tools.
 */
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using ParameterStructure.FlowNetworks;
using ParameterStructure.Geometry;
using ParameterStructure.Mapping;
using ParameterStructure.Parameter;
using ParameterStructure.Referencing;
using ParameterStructure.Values;
using SIMULTAN.Project.ProjectUtils;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Component = ParameterStructure.Component.Component;

namespace SIMULTAN.Project.ManagedData
{
    /// <summary>
    /// Reads and writes component files (extensions codxf and codxfp) and parameter library files (padxf): XML documents
    /// with the components (their parameters, calculations, references, geometry instances, access rights, the rules of
    /// Excel tools they are mapped to, calculator mappings and sub-components) and the networks of a project. Parameters point into value fields
    /// by the value field's id, Excel mappings name the tool and the position of the rule in the tool's rule tree.
    /// </summary>
    public static class ComponentFileIO
    {
        /// <summary>
        /// Root element names of the two file kinds. Reading passes the expected one to
        /// XmlFileIO.Read, and RootNameOf returns the one a file actually has.
        /// </summary>
        internal const string RootName = "Components";
        internal const string ParameterRootName = "Parameters";

        #region Writing

        /// <summary>
        /// Writes components and networks into a file
        /// </summary>
        /// <param name="file">The file (replaced when it exists)</param>
        /// <param name="components">The top-level components</param>
        /// <param name="networks">The top-level networks</param>
        /// <param name="tools">The Excel tools whose rules the components are mapped to; null writes no Excel mappings</param>
        public static void Save(FileInfo file, IEnumerable<Component> components, IEnumerable<FlowNetwork> networks, ExcelToolFactory tools = null)
        {
            // Only the file must be given; ToXml treats null component or network lists as empty.
            if (file == null) throw new ArgumentNullException(nameof(file));
            XmlFileIO.Write(file, ToXml(components, networks, tools));
        }

        /// <summary>
        /// Writes parameters (without component) into a file
        /// </summary>
        /// <param name="file">The file (replaced when it exists)</param>
        public static void SaveParameters(FileInfo file, IEnumerable<Parameter> parameters)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            // A null list writes an empty Parameters root, and null entries are skipped.
            XmlFileIO.Write(file, new XElement(ParameterRootName, (parameters ?? Enumerable.Empty<Parameter>()).Where(x => x != null).Select(ParameterToXml)));
        }

        /// <summary>
        /// The XML of components and networks (with the Excel mappings of the components to rules of the given tools)
        /// </summary>
        internal static XElement ToXml(IEnumerable<Component> components, IEnumerable<FlowNetwork> networks, ExcelToolFactory tools = null)
        {
            // All Component elements come before all Network elements. FromXml reads each group by
            // element name anyway, so the order inside the root does not matter for reading.
            return new XElement(RootName,
                (components ?? Enumerable.Empty<Component>()).Where(x => x != null).Select(x => ComponentToXml(x, tools)),
                (networks ?? Enumerable.Empty<FlowNetwork>()).Where(x => x != null).Select(NetworkToXml));
        }

        /// <summary>
        /// Recursive. Sub-components are written inside their Child elements, so one top-level
        /// element carries the whole tree below it.
        /// </summary>
        private static XElement ComponentToXml(Component component, ExcelToolFactory tools)
        {
            // Only the local id is written. Reading with kept ids gives the component this local
            // id together with an empty global id.
            var element = new XElement("Component",
                new XAttribute("Id", component.ID.LocalId),
                new XAttribute("Name", component.Name ?? string.Empty),
                new XAttribute("Description", component.Description ?? string.Empty),
                new XAttribute("Slot", component.CurrentSlot ?? string.Empty),
                new XAttribute("Visibility", component.Visibility),
                new XAttribute("Generated", component.IsAutomaticallyGenerated),
                new XAttribute("Sorting", component.SortingType),
                new XAttribute("Color", component.ComponentColorArgb),
                new XAttribute("Symbol", component.SymbolId),
                new XAttribute("BoundInNetwork", component.IsBoundInNW));

            element.Add(component.FitsInSlots.Select(x => new XElement("FitsIn", x)));
            // Each access entry holds the role, the rights flags and three times in round-trip
            // text. On reading, ToTime turns an empty text into DateTime.MinValue.
            element.Add(component.AccessLocal.Select(x => new XElement("Access",
                new XAttribute("Role", x.Key),
                new XAttribute("Rights", x.Value.AccessTypeFlags),
                new XAttribute("Write", ToText(x.Value.LastAccess_Write)),
                new XAttribute("Supervise", ToText(x.Value.LastAccess_Supervize)),
                new XAttribute("Release", ToText(x.Value.LastAccess_Release)))));
            // The parameter ids written here are the keys that calculations and calculator
            // mappings use to find parameters again when the file is read.
            element.Add(component.ContainedParameters.Values.Where(x => x != null).Select(ParameterToXml));
            element.Add(component.ContainedCalculations.Select(CalculationToXml));
            // A loaded target supplies its own ids, while an unresolved reference falls back to
            // the ids it stores. OtherProject is true when the target belongs to another factory,
            // or, for an unresolved reference, when its stored local id is not -1. On reading,
            // that flag decides whether the reference keeps the stored ids or is looked up among
            // the components of this file.
            element.Add(component.ReferencedComponents.Select(r => new XElement("Reference",
                new XAttribute("Slot", r.ReferenceFunction.SlotFull),
                new XAttribute("Id", r.Reference != null ? r.Reference.ID.LocalId : r.ReferenceLocalId),
                new XAttribute("GlobalId", r.Reference != null ? r.Reference.ID.GlobalId : r.ReferenceGlobalId),
                new XAttribute("OtherProject", r.Reference != null ? r.Reference.Factory != component.Factory : r.ReferenceLocalId != -1))));
            element.Add(component.GeometryInstances.Select(InstanceToXml));
            // Flattens the per-tool dictionaries into one element per occurrence path.
            // ExcelMappingToXml returns null for an unknown tool or rule, and XElement.Add ignores
            // null, so such mappings are not written.
            element.Add(component.MappingsPerExcelTool.SelectMany(t => t.Value.Select(x => ExcelMappingToXml(t.Key, x.Key, x.Value, tools))));
            // The calculator is written as -1 when it is missing or lives in another factory.
            // Reading then finds no component with that id and drops the mapping.
            element.Add(component.CalculatorMappings.Select(m => new XElement("CalculatorMapping",
                new XAttribute("Name", m.Name ?? string.Empty),
                new XAttribute("Calculator", m.Calculator != null && m.Calculator.Factory == component.Factory ? m.Calculator.ID.LocalId : -1),
                m.InputMapping.Select(x => new XElement("Input", new XAttribute("Data", x.DataParameter.ID), new XAttribute("Calculator", x.CalculatorParameter.ID))),
                m.OutputMapping.Select(x => new XElement("Output", new XAttribute("Data", x.DataParameter.ID), new XAttribute("Calculator", x.CalculatorParameter.ID))))));
            // A slot without a component is still written as an empty Child element. Reading adds
            // it back as a null entry, so the slot itself survives the round trip.
            element.Add(component.ContainedComponents.Select(x => new XElement("Child",
                new XAttribute("Slot", x.Key),
                x.Value == null ? null : ComponentToXml(x.Value, tools))));
            return element;
        }

        /// <summary>
        /// The XML of an Excel mapping of a component: the tool, the path of the occurrence (see
        /// <see cref="Component2ExcelMappingDisplay.GetPath"/>) and the position of the rule in the tool's rule tree (the
        /// index in <see cref="ExcelTool.InputRules"/>, then the indices of the children down to the rule, e.g. "1/0");
        /// null when the tool is not among the tools or the rule is not one of its rules
        /// </summary>
        private static XElement ExcelMappingToXml(string toolName, string path, ExcelMappingNode rule, ExcelToolFactory tools)
        {
            // Walks from the rule up to its top-level ancestor and puts each child index at the
            // front. When the loop ends, rule holds the ancestor that has no parent.
            var position = new List<int>();
            for (; rule != null && rule.Parent != null; rule = rule.Parent)
                position.Insert(0, rule.Parent.Children.IndexOf(rule));
            // With no tools given, or no tool of that name, the root index becomes -1 and the
            // mapping is dropped.
            var tool = tools?.RegisteredTools.FirstOrDefault(x => x.Name == toolName);
            int root = tool == null ? -1 : tool.InputRules.IndexOf(rule);
            if (root < 0)
                return null;
            // Example: a rule that is Children[0] of the rule at InputRules index 1 first yields
            // [0], then the root index is put in front, giving [1,0], which is written as "1/0".
            position.Insert(0, root);

            return new XElement("ExcelMapping",
                new XAttribute("Tool", toolName),
                new XAttribute("Path", path),
                new XAttribute("Rule", string.Join("/", position.Select(x => x.ToString(CultureInfo.InvariantCulture)))));
        }

        /// <summary>
        /// Min, Max and Value go through XmlFileIO.ToText. When reading, a missing Min or Max falls
        /// back to double.MinValue or double.MaxValue.
        /// </summary>
        private static XElement ParameterToXml(Parameter parameter)
        {
            var element = new XElement("Parameter",
                new XAttribute("Id", parameter.ID),
                new XAttribute("Name", parameter.Name ?? string.Empty),
                new XAttribute("Unit", parameter.Unit ?? string.Empty),
                new XAttribute("Category", parameter.Category),
                new XAttribute("Propagation", parameter.Propagation),
                new XAttribute("Min", XmlFileIO.ToText(parameter.ValueMin)),
                new XAttribute("Max", XmlFileIO.ToText(parameter.ValueMax)),
                new XAttribute("Value", XmlFileIO.ToText(parameter.ValueCurrent)),
                new XAttribute("Text", parameter.TextValue ?? string.Empty),
                new XAttribute("Operations", parameter.AllowedOperations));

            // Without a pointer, PointerToXml returns null and the parameter gets no Pointer
            // child.
            element.Add(PointerToXml(parameter.MultiValuePointer));
            return element;
        }

        /// <summary>
        /// The XML of a value field pointer (the id of the value field and the position); null for no pointer
        /// </summary>
        internal static XElement PointerToXml(MultiValuePointer pointer)
        {
            // Each pointer kind stores the id of its value field plus its own position: axis
            // values X, Y and Z for a table, the graph name with X and Y for a function, and row
            // and column for a big table. Any other pointer kind, or null, is not written.
            if (pointer is MultiValueTable.MultiValueTablePointer table)
                return new XElement("Pointer", new XAttribute("Field", table.Table.ID),
                    new XAttribute("X", XmlFileIO.ToText(table.AxisValueX)), new XAttribute("Y", XmlFileIO.ToText(table.AxisValueY)),
                    new XAttribute("Z", XmlFileIO.ToText(table.AxisValueZ)));
            if (pointer is MultiValueFunction.MultiValueFunctionPointer function)
                return new XElement("Pointer", new XAttribute("Field", function.Function.ID),
                    new XAttribute("Graph", function.GraphName ?? string.Empty),
                    new XAttribute("X", XmlFileIO.ToText(function.AxisValueX)), new XAttribute("Y", XmlFileIO.ToText(function.AxisValueY)));
            if (pointer is MultiValueBigTable.MultiValueBigTablePointer bigTable)
                return new XElement("Pointer", new XAttribute("Field", bigTable.Table.ID),
                    new XAttribute("Row", bigTable.Row), new XAttribute("Column", bigTable.Column));
            return null;
        }

        /// <summary>
        /// Creates a pointer into a value field at the position given by the XML of <see cref="PointerToXml"/>
        /// </summary>
        /// <returns>The pointer; null when the field is null or of another kind</returns>
        internal static MultiValuePointer PointerFromXml(XElement pointer, MultiValue field)
        {
            // The kind of pointer is chosen by the type of the field found by id, not by the
            // element. The element's attributes are therefore read the way that field kind
            // expects.
            if (field is MultiValueTable table)
                return new MultiValueTable.MultiValueTablePointer(table,
                    XmlFileIO.AttrDouble(pointer, "X"), XmlFileIO.AttrDouble(pointer, "Y"), XmlFileIO.AttrDouble(pointer, "Z"));
            if (field is MultiValueFunction function)
                return new MultiValueFunction.MultiValueFunctionPointer(function, XmlFileIO.Attr(pointer, "Graph"),
                    XmlFileIO.AttrDouble(pointer, "X"), XmlFileIO.AttrDouble(pointer, "Y"));
            if (field is MultiValueBigTable bigTable)
                return new MultiValueBigTable.MultiValueBigTablePointer(bigTable,
                    XmlFileIO.AttrInt(pointer, "Row"), XmlFileIO.AttrInt(pointer, "Column"));
            return null;
        }

        /// <summary>
        /// Inputs carry their symbol, the bound parameter id (-1 when unbound) and the symbol's
        /// metadata. The range is written as "rowStart;columnStart;rowCount;columnCount" in
        /// invariant culture, which ReadCalculation splits again.
        /// </summary>
        private static XElement CalculationToXml(Calculation calculation)
        {
            return new XElement("Calculation",
                new XAttribute("Name", calculation.Name ?? string.Empty),
                new XAttribute("Expression", calculation.Expression ?? string.Empty),
                new XAttribute("MultiValue", calculation.IsMultiValueCalculation),
                new XAttribute("Aggregation", calculation.ResultAggregation),
                new XAttribute("Override", calculation.OverrideResult),
                new XAttribute("Iterations", calculation.IterationCount),
                calculation.InputParams.Select(x =>
                {
                    var meta = calculation.InputParams.GetMetaData(x.Key);
                    return new XElement("Input",
                        new XAttribute("Symbol", x.Key),
                        new XAttribute("Parameter", x.Value == null ? -1 : x.Value.ID),
                        new XAttribute("Range", string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3}",
                            meta.Range.RowStart, meta.Range.ColumnStart, meta.Range.RowCount, meta.Range.ColumnCount)),
                        new XAttribute("Randomized", meta.IsRandomized),
                        new XAttribute("Mean", XmlFileIO.ToText(meta.RandomizeRelativeMean)),
                        new XAttribute("Deviation", XmlFileIO.ToText(meta.RandomizeDeviation)),
                        new XAttribute("DeviationMode", meta.RandomizeDeviationMode),
                        new XAttribute("Clamping", meta.RandomizeIsClamping),
                        new XAttribute("ClampDeviation", XmlFileIO.ToText(meta.RandomizeClampDeviation)));
                }),
                calculation.ReturnParams.Select(x => new XElement("Return",
                    new XAttribute("Symbol", x.Key),
                    new XAttribute("Parameter", x.Value == null ? -1 : x.Value.ID))));
        }

        /// <summary>
        /// Both the geometry reference and the network element id are written. ReadInstance uses
        /// the pair to choose which constructor to call.
        /// </summary>
        private static XElement InstanceToXml(GeometricRelationship instance)
        {
            return new XElement("Instance",
                new XAttribute("Name", instance.Name ?? string.Empty),
                new XAttribute("Type", instance.State.Type),
                new XAttribute("Realized", instance.State.IsRealized),
                new XAttribute("Connection", instance.State.ConnectionState),
                new XAttribute("File", instance.GeomRef.FileId),
                new XAttribute("Geometry", instance.GeomRef.GeometryId),
                new XAttribute("NetworkElement", instance.InstanceNWElementID.LocalId),
                new XAttribute("NetworkGlobalId", instance.InstanceNWElementID.GlobalId),
                instance.InstanceParameterValuesPersistent.Select(x => new XElement("Value",
                    new XAttribute("Name", x.Key), new XAttribute("Value", XmlFileIO.ToText(x.Value)))));
        }

        /// <summary>
        /// Common attributes come from ElementToXml. Nodes, nested networks and edges are written
        /// inside the network element, and edges point at their nodes by local id.
        /// </summary>
        private static XElement NetworkToXml(FlowNetwork network)
        {
            var element = ElementToXml("Network", network);
            element.Add(new XAttribute("Manager", network.Manager),
                new XAttribute("GeometryFile", network.IndexOfGeometricRepFile),
                new XAttribute("Start", network.NodeStart_ID),
                new XAttribute("End", network.NodeEnd_ID),
                new XAttribute("X", XmlFileIO.ToText(network.PositionX)),
                new XAttribute("Y", XmlFileIO.ToText(network.PositionY)));
            element.Add(network.ContainedNodes.Values.Select(n =>
            {
                var node = ElementToXml("Node", n);
                node.Add(new XAttribute("X", XmlFileIO.ToText(n.PositionX)), new XAttribute("Y", XmlFileIO.ToText(n.PositionY)));
                return node;
            }));
            element.Add(network.ContainedFlowNetworks.Values.Select(NetworkToXml));
            element.Add(network.ContainedEdges.Values.Select(e =>
            {
                var edge = ElementToXml("Edge", e);
                // A missing end node is written as -1. Reading fails with a FormatException when
                // an edge's nodes cannot be found.
                edge.Add(new XAttribute("StartNode", e.Start?.ID.LocalId ?? -1), new XAttribute("EndNode", e.End?.ID.LocalId ?? -1));
                return edge;
            }));
            return element;
        }

        /// <summary>
        /// Content is the local id of the component attached to the element, or -1 when there is
        /// none. Reading only resolves it against components from the same file.
        /// </summary>
        private static XElement ElementToXml(string name, FlNetElement element)
        {
            return new XElement(name,
                new XAttribute("Id", element.ID.LocalId),
                new XAttribute("Name", element.Name ?? string.Empty),
                new XAttribute("Description", element.Description ?? string.Empty),
                new XAttribute("Content", element.Content == null ? -1 : element.Content.ID.LocalId));
        }

        /// <summary>
        /// The "o" format keeps the DateTimeKind, and ToTime parses it back with RoundtripKind.
        /// </summary>
        private static string ToText(DateTime time)
        {
            return time.ToString("o", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Reading

        /// <summary>
        /// Reads the components and networks of a file into a factory
        /// </summary>
        /// <param name="valueFields">Finds a value field by the id it has in the file (null when unknown)</param>
        /// <returns>The top-level components read; they keep the ids of the file</returns>
        /// <exception cref="ProjectIOException">The file is missing or no component file</exception>
        public static List<Component> LoadInto(FileInfo file, ComponentFactory factory, Func<long, MultiValue> valueFields)
        {
            // XmlFileIO.Read is given the expected root name. Parse errors from the XML content
            // are then wrapped into a ProjectIOException for this file.
            var root = XmlFileIO.Read(file, RootName);
            try
            {
                // Ids from the file are kept, so components, parameters and network elements get
                // the local ids stored in the file.
                return FromXml(root, factory, valueFields, true);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidOperationException)
            {
                throw new ProjectIOException(file.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }
        }

        /// <summary>
        /// Reads the parameters of a parameter library file
        /// </summary>
        /// <param name="valueFields">Finds a value field by the id it has in the file (null when unknown)</param>
        /// <returns>The parameters (without component)</returns>
        /// <exception cref="ProjectIOException">The file is missing or no parameter file</exception>
        public static List<Parameter> LoadParameters(FileInfo file, Func<long, MultiValue> valueFields)
        {
            var root = XmlFileIO.Read(file, ParameterRootName);
            try
            {
                // Each parameter is read on its own with its file id kept. There are no links to
                // resolve here, because calculations and mappings are not part of this file kind.
                return root.Elements("Parameter").Select(x => ParameterFromXml(x, valueFields, true)).ToList();
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                throw new ProjectIOException(file.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }
        }

        /// <summary>
        /// Connects the Excel mappings read with the components to the rules of the tools, once the tools are read. Mappings
        /// to a tool or a rule that does not exist are removed.
        /// </summary>
        /// <param name="factory">The components</param>
        /// <exception cref="FormatException">A rule position is no list of numbers</exception>
        internal static void RestoreExcelMappings(ComponentFactory factory, ExcelToolFactory tools)
        {
            // Runs after FromXml, once the tools are loaded. Until then every mapping read holds a
            // StoredExcelRule placeholder.
            foreach (var component in factory.GetAllComponents())
            {
                // The keys and placeholder entries are copied with ToList because entries are
                // replaced or removed while the loop runs.
                foreach (var toolName in component.MappingsPerExcelTool.Keys.ToList())
                {
                    var rules = component.MappingsPerExcelTool[toolName];
                    var tool = tools.RegisteredTools.FirstOrDefault(x => x.Name == toolName);
                    foreach (var stored in rules.Where(x => x.Value is StoredExcelRule).ToList())
                    {
                        // A placeholder is replaced by the real rule at its position, or removed
                        // when the tool or the position does not exist.
                        var rule = tool == null ? null : RuleAt(tool, ((StoredExcelRule)stored.Value).Position);
                        if (rule != null)
                            rules[stored.Key] = rule;
                        else
                            rules.Remove(stored.Key);
                    }
                    // A tool entry left with no mappings is removed entirely.
                    if (rules.Count == 0)
                        component.MappingsPerExcelTool.Remove(toolName);
                }
            }
        }

        /// <summary>
        /// The rule at a position in the rule tree of a tool (see <see cref="ExcelMappingToXml"/>), null when there is none
        /// </summary>
        private static ExcelMappingNode RuleAt(ExcelTool tool, string position)
        {
            // Follows the indices level by level. For "1/0" it takes InputRules[1], then that
            // rule's Children[0]. Any index out of range gives null, and a part that is not a
            // number makes int.Parse throw a FormatException.
            IList<ExcelMappingNode> level = tool.InputRules;
            ExcelMappingNode rule = null;
            foreach (var index in position.Split('/').Select(x => int.Parse(x, CultureInfo.InvariantCulture)))
            {
                if (index < 0 || index >= level.Count)
                    return null;
                rule = level[index];
                level = rule.Children;
            }
            return rule;
        }

        /// <summary>
        /// A rule read with a component: it stands for the rule at <see cref="Position"/> of the tool until the tools are
        /// read (see <see cref="RestoreExcelMappings"/>). It is inactive, so it writes nothing.
        /// </summary>
        private sealed class StoredExcelRule : ExcelMappingNode
        {
            /// <summary>
            /// Kept as unparsed text, so a malformed position only fails later in
            /// RestoreExcelMappings, not while the component is being read.
            /// </summary>
            internal string Position { get; }

            internal StoredExcelRule(string position)
                : base(null, position, string.Empty, MappingSubject.Component, null, ExcelMappingRange.SingleValue, true, null,
                      0, 0, 0, 0, TraversalStrategy.None, false)
            {
                this.Position = position;
            }
        }

        /// <summary>
        /// The name of the root element of an XML file, null when the file is no XML file
        /// </summary>
        internal static string RootNameOf(FileInfo file)
        {
            // Reads only up to the first content node, skipping the declaration, comments and
            // whitespace, so the rest of the file is never parsed. Files that cannot be opened or
            // are not XML give null.
            try
            {
                using (var reader = XmlReader.Create(file.FullName))
                {
                    reader.MoveToContent();
                    return reader.LocalName;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads components and networks from their XML into a factory
        /// </summary>
        internal static List<Component> FromXml(XElement root, ComponentFactory factory, Func<long, MultiValue> valueFields, bool keepIds)
        {
            // A null value field lookup is replaced by one that returns null, so every pointer in
            // the file is dropped.
            var context = new ReadContext(valueFields ?? (x => null), keepIds);

            // ToList reads every component once, before any is added to the factory and before any
            // link runs.
            var components = root.Elements("Component").Select(x => context.ReadComponent(x)).ToList();
            foreach (var component in components)
                factory.ComponentRecord.Add(component);

            // References, calculation bindings and calculator mappings can only be resolved now,
            // because their targets may appear later in the file than the component that points to
            // them.
            context.ResolveLinks();

            // Networks are read after the components so that element content can be looked up by
            // component file id. All networks get the factory's global id.
            foreach (var network in root.Elements("Network"))
                factory.NetworkRecord.Add(context.ReadNetwork(network, factory.GlobalId));
            return components;
        }

        private static Parameter ParameterFromXml(XElement element, Func<long, MultiValue> valueFields, bool keepId)
        {
            // Min and Max default to the full double range, and allowed operations default to All.
            var parameter = new Parameter(XmlFileIO.Attr(element, "Name"), XmlFileIO.Attr(element, "Unit"),
                XmlFileIO.AttrDouble(element, "Value"), XmlFileIO.AttrDouble(element, "Min", double.MinValue), XmlFileIO.AttrDouble(element, "Max", double.MaxValue),
                XmlFileIO.AttrEnum(element, "Operations", ParameterOperations.All));
            // With kept ids, the file id becomes the parameter's id and is passed to
            // Parameter.ReserveId. Without them the parameter keeps the id from its constructor,
            // while ReadContext still indexes it by the file id.
            if (keepId)
            {
                parameter.ID = XmlFileIO.AttrLong(element, "Id");
                Parameter.ReserveId(parameter.ID);
            }
            // A missing category, propagation or text keeps the value the constructor gave.
            parameter.Category = XmlFileIO.AttrEnum(element, "Category", parameter.Category);
            parameter.Propagation = XmlFileIO.AttrEnum(element, "Propagation", parameter.Propagation);
            parameter.TextValue = XmlFileIO.Attr(element, "Text");

            var pointer = element.Element("Pointer");
            if (pointer != null)
            {
                // The field id is resolved through the caller's lookup. An unknown id gives null,
                // PointerFromXml then returns null, and the parameter keeps no pointer.
                var pointerObject = PointerFromXml(pointer, valueFields(XmlFileIO.AttrLong(pointer, "Field")));
                if (pointerObject != null)
                    parameter.MultiValuePointer = pointerObject;
            }
            return parameter;
        }

        /// <summary>
        /// The state while reading one file: the components and parameters by their ids in the file, and the links between
        /// them that are resolved once everything is read
        /// </summary>
        private class ReadContext
        {
            /// <summary>
            /// Lookup for value fields by their id in the file, used for parameter pointers.
            /// </summary>
            private readonly Func<long, MultiValue> valueFields;
            private readonly bool keepIds;
            /// <summary>
            /// Components and parameters are keyed by their id in the file, not by the id they end
            /// up with, so links resolve whether or not ids are kept. A duplicate file id replaces
            /// the earlier entry.
            /// </summary>
            private readonly Dictionary<long, Component> components = new Dictionary<long, Component>();
            private readonly Dictionary<long, Parameter> parameters = new Dictionary<long, Parameter>();
            /// <summary>
            /// Deferred actions that need every component and parameter of the file. ResolveLinks
            /// runs them in the order they were added.
            /// </summary>
            private readonly List<Action> links = new List<Action>();

            internal ReadContext(Func<long, MultiValue> valueFields, bool keepIds)
            {
                this.valueFields = valueFields;
                this.keepIds = keepIds;
            }

            internal Component ReadComponent(XElement element)
            {
                var component = new Component();
                long fileId = XmlFileIO.AttrLong(element, "Id");
                // Only with kept ids does the component take the file id, paired with an empty
                // global id. Otherwise it keeps the id its constructor gave it.
                if (this.keepIds)
                    component.ID = new SimObjectId(Guid.Empty, fileId);
                this.components[fileId] = component;

                component.Name = XmlFileIO.Attr(element, "Name");
                component.Description = XmlFileIO.Attr(element, "Description");
                component.CurrentSlot = XmlFileIO.Attr(element, "Slot", component.CurrentSlot);
                // A missing visibility makes the component hidden, while other missing attributes
                // keep the new component's defaults.
                component.Visibility = XmlFileIO.AttrEnum(element, "Visibility", ComponentVisibility.Hidden);
                component.IsAutomaticallyGenerated = XmlFileIO.AttrBool(element, "Generated");
                component.SortingType = XmlFileIO.AttrEnum(element, "Sorting", component.SortingType);
                // The color is parsed as an unsigned number. Any text that is not one throws a
                // FormatException, which LoadInto reports as a ProjectIOException.
                component.ComponentColorArgb = uint.Parse(XmlFileIO.Attr(element, "Color", component.ComponentColorArgb.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
                component.SymbolId = XmlFileIO.AttrLong(element, "Symbol", component.SymbolId);
                component.IsBoundInNW = XmlFileIO.AttrBool(element, "BoundInNetwork");

                foreach (var slot in element.Elements("FitsIn"))
                    component.FitsInSlots.Add(slot.Value);

                foreach (var access in element.Elements("Access"))
                {
                    // The tracker for the role is taken from AccessLocal and filled in place. A
                    // missing role reads as ComponentManagerType.None.
                    var tracker = component.AccessLocal[XmlFileIO.AttrEnum(access, "Role", ComponentManagerType.None)];
                    tracker.AccessTypeFlags = XmlFileIO.AttrEnum(access, "Rights", tracker.AccessTypeFlags);
                    tracker.LastAccess_Write = ToTime(XmlFileIO.Attr(access, "Write"));
                    tracker.LastAccess_Supervize = ToTime(XmlFileIO.Attr(access, "Supervise"));
                    tracker.LastAccess_Release = ToTime(XmlFileIO.Attr(access, "Release"));
                }

                foreach (var p in element.Elements("Parameter"))
                {
                    // The id attribute is read separately because parameter.ID differs from the
                    // file id when ids are not kept. The context needs the file id, the component
                    // needs the actual id.
                    long id = XmlFileIO.AttrLong(p, "Id");
                    var parameter = ParameterFromXml(p, this.valueFields, this.keepIds);
                    this.parameters[id] = parameter;
                    component.ContainedParameters.Add(parameter.ID, parameter);
                }

                foreach (var c in element.Elements("Calculation"))
                    component.ContainedCalculations.Add(this.ReadCalculation(c));

                foreach (var r in element.Elements("Reference"))
                {
                    // The reference is created later in a link, since its target may be read after
                    // this component. Example: Id 7 without OtherProject becomes a resolved
                    // reference when a component with file id 7 was read. When there is none, the
                    // reference holds only the slot.
                    var slot = new Slot(XmlFileIO.Attr(r, "Slot"));
                    long targetId = XmlFileIO.AttrLong(r, "Id", -1);
                    Guid targetGlobalId = XmlFileIO.AttrGuid(r, "GlobalId");
                    bool otherProject = XmlFileIO.AttrBool(r, "OtherProject");
                    this.links.Add(() =>
                    {
                        // A reference is created once its target is known; a target in another project keeps its ids until
                        // the reference is restored, any other target outside of the file stays unresolved
                        component.ReferencedComponents.Add(otherProject ? new ComponentReference(component, targetGlobalId, targetId, slot)
                            : this.components.TryGetValue(targetId, out var target) ? new ComponentReference(component, target, slot)
                            : new ComponentReference(component, slot));
                    });
                }

                foreach (var i in element.Elements("Instance"))
                    component.GeometryInstances.Add(ReadInstance(i));

                // Mappings are grouped per tool and keyed by occurrence path, and a repeated path
                // keeps the last one read. Each entry is a placeholder until RestoreExcelMappings
                // runs.
                foreach (var m in element.Elements("ExcelMapping"))
                {
                    var toolName = XmlFileIO.Attr(m, "Tool");
                    if (!component.MappingsPerExcelTool.TryGetValue(toolName, out var rules))
                    {
                        rules = new Dictionary<string, ExcelMappingNode>();
                        component.MappingsPerExcelTool.Add(toolName, rules);
                    }
                    rules[XmlFileIO.Attr(m, "Path")] = new StoredExcelRule(XmlFileIO.Attr(m, "Rule"));
                }

                // Deferred because the calculator and its parameters may be read later. A pair is
                // only added when both parameter ids are known, and every child other than Input
                // is added to the output mapping.
                foreach (var m in element.Elements("CalculatorMapping"))
                {
                    this.links.Add(() =>
                    {
                        // A mapping to a calculator outside of the file is dropped
                        if (!this.components.TryGetValue(XmlFileIO.AttrLong(m, "Calculator", -1), out var calculator))
                            return;
                        var mapping = ComponentMapping.CreateMappingTo(component, XmlFileIO.Attr(m, "Name"), calculator);
                        foreach (var pair in m.Elements())
                            if (this.parameters.TryGetValue(XmlFileIO.AttrLong(pair, "Data", -1), out var data)
                                && this.parameters.TryGetValue(XmlFileIO.AttrLong(pair, "Calculator", -1), out var calculatorParameter))
                                (pair.Name == "Input" ? mapping.InputMapping : mapping.OutputMapping).Add(new CalculatorParameterMapping(data, calculatorParameter));
                    });
                }

                // Reads the child recursively with the same context, so its parameters and id join
                // the lookups and its links run in the same ResolveLinks call.
                foreach (var child in element.Elements("Child"))
                {
                    var sub = child.Element("Component");
                    component.ContainedComponents.Add(XmlFileIO.Attr(child, "Slot"), sub == null ? null : this.ReadComponent(sub));
                }
                return component;
            }

            private Calculation ReadCalculation(XElement element)
            {
                var calculation = new Calculation(XmlFileIO.Attr(element, "Name"), XmlFileIO.Attr(element, "Expression"));
                calculation.IsMultiValueCalculation = XmlFileIO.AttrBool(element, "MultiValue");
                calculation.ResultAggregation = XmlFileIO.AttrEnum(element, "Aggregation", calculation.ResultAggregation);
                calculation.OverrideResult = XmlFileIO.AttrBool(element, "Override");
                // Iterations and aggregation keep the calculation's defaults when their attributes
                // are missing.
                calculation.IterationCount = XmlFileIO.AttrInt(element, "Iterations", calculation.IterationCount);

                foreach (var input in element.Elements("Input"))
                {
                    var symbol = XmlFileIO.Attr(input, "Symbol");
                    var meta = calculation.InputParams.GetMetaData(symbol);
                    // The range defaults to all zeros when the attribute is missing, and its four
                    // parts map to the RowColumnRange constructor in the order written by
                    // CalculationToXml.
                    var range = XmlFileIO.Attr(input, "Range", "0;0;0;0").Split(';').Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                    meta.Range = new RowColumnRange(range[0], range[1], range[2], range[3]);
                    meta.IsRandomized = XmlFileIO.AttrBool(input, "Randomized");
                    meta.RandomizeRelativeMean = XmlFileIO.AttrDouble(input, "Mean", meta.RandomizeRelativeMean);
                    meta.RandomizeDeviation = XmlFileIO.AttrDouble(input, "Deviation", meta.RandomizeDeviation);
                    meta.RandomizeDeviationMode = XmlFileIO.AttrEnum(input, "DeviationMode", meta.RandomizeDeviationMode);
                    meta.RandomizeIsClamping = XmlFileIO.AttrBool(input, "Clamping");
                    meta.RandomizeClampDeviation = XmlFileIO.AttrDouble(input, "ClampDeviation", meta.RandomizeClampDeviation);
                    // The symbol is bound now and filled later, because the parameter may belong
                    // to a component read afterwards.
                    this.Bind(calculation.InputParams, symbol, XmlFileIO.AttrLong(input, "Parameter", -1));
                }
                foreach (var ret in element.Elements("Return"))
                    this.Bind(calculation.ReturnParams, XmlFileIO.Attr(ret, "Symbol"), XmlFileIO.AttrLong(ret, "Parameter", -1));
                return calculation;
            }

            /// <summary>
            /// Setting null first registers the symbol right away. The link fills it in only when
            /// the parameter id belongs to this file, so -1 or an unknown id leaves the symbol
            /// unbound.
            /// </summary>
            private void Bind(CalculationParameterCollection collection, string symbol, long parameterId)
            {
                collection[symbol] = null;
                this.links.Add(() =>
                {
                    if (this.parameters.TryGetValue(parameterId, out var parameter))
                        collection[symbol] = parameter;
                });
            }

            private static GeometricRelationship ReadInstance(XElement element)
            {
                // A missing type reads as Undefined, and a missing file or geometry reads as -1
                // and 0.
                var type = XmlFileIO.AttrEnum(element, "Type", GeometryRelationType.Undefined);
                var reference = new GeometricReference(XmlFileIO.AttrInt(element, "File", -1), ulong.Parse(XmlFileIO.Attr(element, "Geometry", "0"), CultureInfo.InvariantCulture));
                var networkElement = new SimObjectId(XmlFileIO.AttrGuid(element, "NetworkGlobalId"), XmlFileIO.AttrLong(element, "NetworkElement", -1));

                // The network-element constructor is used only when a network element id is set
                // and there is no geometry reference. Every other case uses the geometry
                // reference.
                var instance = networkElement != SimObjectId.Empty && reference == GeometricReference.Empty
                    ? new GeometricRelationship(XmlFileIO.Attr(element, "Name"), type, networkElement)
                    : new GeometricRelationship(XmlFileIO.Attr(element, "Name"), type, reference);
                // The network element id and the state are set after construction, so both are
                // taken from the file whichever constructor was used.
                instance.InstanceNWElementID = networkElement;
                instance.State = new GeometryRelationState(type, XmlFileIO.AttrBool(element, "Realized"),
                    XmlFileIO.AttrEnum(element, "Connection", instance.State.ConnectionState));
                foreach (var value in element.Elements("Value"))
                    instance.InstanceParameterValuesPersistent[XmlFileIO.Attr(value, "Name")] = XmlFileIO.AttrDouble(value, "Value");
                return instance;
            }

            /// <summary>
            /// Resolves calculation bindings, references and calculator mappings once all components are read and in the factory
            /// </summary>
            internal void ResolveLinks()
            {
                // Runs every queued action once. Clearing the list afterwards makes a second call
                // do nothing.
                foreach (var link in this.links)
                    link();
                this.links.Clear();
            }

            internal FlowNetwork ReadNetwork(XElement element, Guid globalId)
            {
                // ElementId records the mapping from file id to actual id before any nested
                // element is read.
                var network = new FlowNetwork(globalId, this.ElementId(element), XmlFileIO.Attr(element, "Name"), XmlFileIO.Attr(element, "Description"),
                    XmlFileIO.AttrEnum(element, "Manager", ComponentManagerType.None), XmlFileIO.AttrDouble(element, "X"), XmlFileIO.AttrDouble(element, "Y"));
                this.ReadContent(network, element);
                network.IndexOfGeometricRepFile = XmlFileIO.AttrInt(element, "GeometryFile", -1);

                // Nodes are added before sub-networks and edges, so edges can find their end nodes
                // by id.
                foreach (var n in element.Elements("Node"))
                {
                    var node = new FlNetNode(globalId, this.ElementId(n), XmlFileIO.Attr(n, "Name"), XmlFileIO.Attr(n, "Description"),
                        XmlFileIO.AttrDouble(n, "X"), XmlFileIO.AttrDouble(n, "Y"));
                    this.ReadContent(node, n);
                    network.AddElement(node);
                }
                foreach (var sub in element.Elements("Network"))
                    network.AddElement(this.ReadNetwork(sub, globalId));
                foreach (var e in element.Elements("Edge"))
                {
                    // The end node ids in the file are translated through the id map first. When
                    // either node is not found, reading stops with a FormatException that LoadInto
                    // wraps.
                    if (!network.TryGetNode(this.MappedElementId(XmlFileIO.AttrLong(e, "StartNode", -1)), out var start) ||
                        !network.TryGetNode(this.MappedElementId(XmlFileIO.AttrLong(e, "EndNode", -1)), out var end))
                        throw new FormatException(string.Format("Edge {0} connects unknown nodes", XmlFileIO.Attr(e, "Id")));
                    var edge = new FlNetEdge(globalId, this.ElementId(e), XmlFileIO.Attr(e, "Name"), XmlFileIO.Attr(e, "Description"), start, end);
                    this.ReadContent(edge, e);
                    network.AddElement(edge);
                }

                // Start and end nodes are optional and are only set when the translated id names a
                // node of this network.
                if (network.TryGetNode(this.MappedElementId(XmlFileIO.AttrLong(element, "Start", -1)), out var startNode))
                    network.SetStartNode(startNode);
                if (network.TryGetNode(this.MappedElementId(XmlFileIO.AttrLong(element, "End", -1)), out var endNode))
                    network.SetEndNode(endNode);
                return network;
            }

            /// <summary>
            /// Maps file ids of network elements to the ids they were given. It is shared by all
            /// networks of the file.
            /// </summary>
            private readonly Dictionary<long, long> elementIds = new Dictionary<long, long>();

            private long ElementId(XElement element)
            {
                long fileId = XmlFileIO.AttrLong(element, "Id");
                // Example: without kept ids, a node with file id 12 gets the next free local id,
                // say 40. Then elementIds[12] = 40, and an edge whose StartNode is 12 looks up
                // node 40.
                long id = this.keepIds ? fileId : FlNetElement.NextLocalId();
                this.elementIds[fileId] = id;
                return id;
            }

            private long MappedElementId(long fileId)
            {
                // File ids that were never read map to -1.
                return this.elementIds.TryGetValue(fileId, out var id) ? id : -1;
            }

            private void ReadContent(FlNetElement networkElement, XElement element)
            {
                // Only components from this file can become content. Any other id leaves the
                // element without content.
                if (this.components.TryGetValue(XmlFileIO.AttrLong(element, "Content", -1), out var content))
                    networkElement.Content = content;
            }

            private static DateTime ToTime(string text)
            {
                // An empty text stands for DateTime.MinValue. Any other text is parsed as the
                // round-trip format that ToText writes, keeping its kind.
                return string.IsNullOrEmpty(text) ? DateTime.MinValue : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
        }

        #endregion
    }
}
