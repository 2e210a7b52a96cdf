/*
 * Writes Excel tools as a flat list of code/value line pairs and rebuilds them from such text.
 * Write emits a section header, then for each tool a tool entity, its input rule trees depth first
 * with a depth code on every rule, its output rules and range rules, and an end entity, closing
 * with ENDSEC and EOF. Values are escaped so each stays on a single line, and pattern values carry
 * a type letter so they come back with their type. Read parses the text into entities, checks the
 * section header and rebuilds each tool, keeping a stack of the latest rule per depth to find each
 * rule's parent. Output rules come back holding only the id of their target parameter.
 */
using ParameterStructure.DXF;
using ParameterStructure.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ParameterStructure.EXCEL
{
    /// <summary>
    /// Writes and reads Excel tools as text in the code/value line pairs of the DXF files of the project:
    /// each entry is a line with an integer code followed by a line with the value. Code 0 starts an entity.
    /// Rules are written parents first; code 90 gives the depth of a rule in the rule tree.
    /// </summary>
    internal static class ExcelToolSerializer
    {
        private const string SECTION = "SECTION", ENDSEC = "ENDSEC", EOF = "EOF";
        private const string SECTION_NAME = "EXCEL_TOOLS";
        private const string TOOL = "EXCEL_TOOL", TOOL_END = "EXCEL_TOOL_END";
        private const string RULE = "EXCEL_RULE", OUTPUT_RULE = "EXCEL_OUTPUT_RULE", RANGE_RULE = "EXCEL_RANGE_RULE";

        /// <summary>
        /// The meaning of a code depends on the entity kind it appears in: C_INT_A is MaxLevel in a
        /// tool, the column offset from the parent in a rule and the column in a range, so the
        /// writer and reader must agree on each kind separately.
        /// </summary>
        private const int C_ENTITY = 0, C_NAME = 1, C_TEXT2 = 2, C_SUBJECT = 3, C_STRATEGY = 4, C_RANGE = 5, C_FLAG1 = 6, C_FLAG2 = 7,
            C_INT_A = 10, C_INT_B = 11, C_INT_C = 12, C_INT_D = 13,
            C_TARGET_ID = 20, C_TARGET_COLUMN = 21, C_TARGET_ROW = 22,
            C_PROPERTY = 30, C_TYPE = 31,
            C_PATTERN_NAME = 40, C_PATTERN_VALUE = 41, C_PARAM_PATTERN_NAME = 42, C_PARAM_PATTERN_VALUE = 43,
            C_DEPTH = 90;

        #region Writing

        internal static void Write(IEnumerable<ExcelTool> tools, StringBuilder sb)
        {
            Add(sb, C_ENTITY, SECTION);
            Add(sb, C_TEXT2, SECTION_NAME);
            foreach (var tool in tools)
            {
                Add(sb, C_ENTITY, TOOL);
                Add(sb, C_NAME, tool.Name);
                Add(sb, C_TEXT2, tool.MacroName);
                Add(sb, C_INT_A, tool.MaxLevel);
                Add(sb, C_INT_B, tool.MaxRefLevel);

                // Roots for which ExcelMappingNode.IsNothing is true are not written, and neither
                // is any rule below them.
                foreach (var root in tool.InputRules.Where(x => !ExcelMappingNode.IsNothing(x)))
                    WriteRule(sb, root, 0);

                foreach (var rule in tool.OutputRules)
                {
                    Add(sb, C_ENTITY, OUTPUT_RULE);
                    Add(sb, C_NAME, rule.NodeName);
                    WriteRange(sb, rule.ExcelData);
                    Add(sb, C_FLAG1, rule.UnmapByFilter ? 1 : 0);
                    // Without a target id no line is written; Read then falls back to null through
                    // the default of Get.
                    if (rule.TargetParameterId != null)
                        Add(sb, C_TARGET_ID, rule.TargetParameterId);
                    Add(sb, C_TARGET_COLUMN, rule.TargetColumn);
                    Add(sb, C_TARGET_ROW, rule.TargetRow);
                    WritePatterns(sb, rule.PatternsToMatchInPropertyOfComp, C_PATTERN_NAME, C_PATTERN_VALUE);
                    WritePatterns(sb, rule.PatternsToMatchInPropertyOfParam, C_PARAM_PATTERN_NAME, C_PARAM_PATTERN_VALUE);
                }

                foreach (var rangeRule in tool.OutputRangeRules)
                {
                    Add(sb, C_ENTITY, RANGE_RULE);
                    WriteRange(sb, rangeRule.Key);
                    // Types are stored by full name; a null type becomes an empty string, which
                    // ResolveType turns back into null.
                    Add(sb, C_TYPE, rangeRule.Value?.FullName ?? string.Empty);
                }

                Add(sb, C_ENTITY, TOOL_END);
            }
            Add(sb, C_ENTITY, ENDSEC);
            Add(sb, C_ENTITY, EOF);
        }

        /// <summary>
        /// Writes the rule before its children, each child one level deeper. Example: root A with
        /// children B and C, where B has child D, is written as A at depth 0, B at 1, D at 2, then
        /// C at 1.
        /// </summary>
        private static void WriteRule(StringBuilder sb, ExcelMappingNode rule, int depth)
        {
            Add(sb, C_ENTITY, RULE);
            Add(sb, C_DEPTH, depth);
            Add(sb, C_NAME, rule.NodeName);
            Add(sb, C_TEXT2, rule.SheetName);
            Add(sb, C_SUBJECT, rule.Subject.ToString());
            Add(sb, C_STRATEGY, rule.Strategy.ToString());
            Add(sb, C_RANGE, rule.RangeOfValuesPerProperty.ToString());
            Add(sb, C_FLAG1, rule.OrderHorizontally ? 1 : 0);
            Add(sb, C_FLAG2, rule.NodeIsActive ? 1 : 0);
            Add(sb, C_INT_A, rule.OffsetFromParentColumns);
            Add(sb, C_INT_B, rule.OffsetFromParentRows);
            Add(sb, C_INT_C, rule.OffsetBtwApplicationsColumns);
            Add(sb, C_INT_D, rule.OffsetBtwApplicationsRows);
            // Each property name is followed by its type name, so Read can take them back as pairs
            // of codes 30 and 31.
            foreach (var property in rule.Properties)
            {
                Add(sb, C_PROPERTY, property.Key);
                Add(sb, C_TYPE, property.Value?.FullName ?? string.Empty);
            }
            WritePatterns(sb, rule.PatternsToMatchInProperty, C_PATTERN_NAME, C_PATTERN_VALUE);

            foreach (var child in rule.Children)
                WriteRule(sb, child, depth + 1);
        }

        private static void WriteRange(StringBuilder sb, DataToExcelMapping mapping)
        {
            Add(sb, C_TEXT2, mapping.SheetName);
            Add(sb, C_INT_A, mapping.Column);
            Add(sb, C_INT_B, mapping.Row);
            Add(sb, C_INT_C, mapping.ColumnCount);
            Add(sb, C_INT_D, mapping.RowCount);
        }

        private static void WritePatterns(StringBuilder sb, IEnumerable<(string, object)> patterns, int nameCode, int valueCode)
        {
            foreach (var pattern in patterns)
            {
                Add(sb, nameCode, pattern.Item1);
                Add(sb, valueCode, EncodeValue(pattern.Item2));
            }
        }

        private static void Add(StringBuilder sb, int code, int value)
        {
            Add(sb, code, value.ToString(CultureInfo.InvariantCulture));
        }

        private static void Add(StringBuilder sb, int code, string value)
        {
            // Every entry is exactly two lines: the code in invariant culture and the escaped
            // value, so a null value is written as an empty line.
            sb.Append(code.ToString(CultureInfo.InvariantCulture)).Append('\n');
            sb.Append(Escape(value ?? string.Empty)).Append('\n');
        }

        private static string Escape(string value)
        {
            // Backslashes are replaced first; done later, they would double the backslashes added
            // for newlines. Example: "a", newline, "b" becomes the single line a\nb.
            return value.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string value)
        {
            var sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                // A backslash escapes the next character: n and r give newline and carriage
                // return, any other character (such as a second backslash) is kept as it is, and a
                // lone backslash at the end stays.
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    i++;
                    sb.Append(value[i] == 'n' ? '\n' : value[i] == 'r' ? '\r' : value[i]);
                }
                else
                    sb.Append(value[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Encodes a pattern value as a type letter, a colon and the invariant text of the value
        /// </summary>
        internal static string EncodeValue(object value)
        {
            switch (value)
            {
                // The letter before the colon names the type; the body after it holds the value,
                // empty for null.
                case null: return "N:";
                case string s: return "S:" + s;
                case bool b: return "B:" + (b ? "1" : "0");
                case int i: return "I:" + i.ToString(CultureInfo.InvariantCulture);
                case long l: return "L:" + l.ToString(CultureInfo.InvariantCulture);
                // The round-trip format "R" keeps enough digits for double.Parse to give back the
                // same value.
                case double d: return "D:" + d.ToString("R", CultureInfo.InvariantCulture);
                // Must stay before the Enum case; the relation state is stored as its type name
                // and a 1 or 0 for IsRealized, separated by a bar.
                case GeometryRelationState g: return "G:" + g.Type.ToString() + "|" + (g.IsRealized ? "1" : "0");
                // The enum's full type name is stored so DecodeValue can find the enum type again;
                // values of any other type fall to the default and come back as plain strings.
                case Enum e: return "E:" + e.GetType().FullName + "|" + e.ToString();
                default: return "S:" + value.ToString();
            }
        }

        /// <summary>
        /// Decodes a value written by <see cref="EncodeValue"/>
        /// </summary>
        internal static object DecodeValue(string text)
        {
            // The shortest valid text is a type letter and a colon, as "N:" for null.
            if (text.Length < 2 || text[1] != ':')
                throw new FormatException("Invalid pattern value: " + text);
            string body = text.Substring(2);
            switch (text[0])
            {
                case 'N': return null;
                // Strings are returned unchanged, so a string holding a colon or bar needs no
                // further escaping.
                case 'S': return body;
                // Any body other than "1" reads as false.
                case 'B': return body == "1";
                case 'I': return int.Parse(body, CultureInfo.InvariantCulture);
                case 'L': return long.Parse(body, CultureInfo.InvariantCulture);
                case 'D': return double.Parse(body, CultureInfo.InvariantCulture);
                case 'G':
                    {
                        // The first part is the relation type name, the second the realized flag.
                        var parts = body.Split('|');
                        return new GeometryRelationState((GeometryRelationType)Enum.Parse(typeof(GeometryRelationType), parts[0]), parts[1] == "1");
                    }
                case 'E':
                    {
                        // Splits at the first bar, so the type name must not contain one, while
                        // the value name may.
                        int split = body.IndexOf('|');
                        var type = ResolveType(body.Substring(0, split));
                        if (type == null || !type.IsEnum)
                            throw new FormatException("Unknown enum type in: " + text);
                        return Enum.Parse(type, body.Substring(split + 1));
                    }
                default:
                    throw new FormatException("Invalid pattern value: " + text);
            }
        }

        private static Type ResolveType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
                return null;
            // Looks first with Type.GetType, then in the assembly of ExcelTool, then in every
            // loaded assembly, taking the first match; a name found nowhere gives null.
            return Type.GetType(fullName) ?? typeof(ExcelTool).Assembly.GetType(fullName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }

        #endregion

        #region Reading

        internal static List<ExcelTool> Read(string text)
        {
            // Unescape is handed to the parser so the values come back as they were before Escape.
            var entities = DXFEntity.Parse(text, Unescape);

            // Empty text or a first entity other than the EXCEL_TOOLS section is rejected before
            // anything is built.
            if (entities.Count == 0 || entities[0].Kind != SECTION || entities[0].Get(C_TEXT2) != SECTION_NAME)
                throw new FormatException("The text is no Excel tool library");

            var tools = new List<ExcelTool>();
            ExcelTool tool = null;
            // Entry i holds the latest rule read at depth i in the current tool; it is cleared on
            // each new tool so rules never find parents in another tool.
            var ruleStack = new List<ExcelMappingNode>();
            foreach (var entity in entities.Skip(1))
            {
                switch (entity.Kind)
                {
                    case TOOL:
                        // The defaults 8 and 2 are passed for MaxLevel and MaxRefLevel; the tool
                        // starts without rules and is filled by the entities that follow it.
                        tool = new ExcelTool(entity.Get(C_NAME), entity.Get(C_TEXT2), entity.GetInt(C_INT_A, 8), entity.GetInt(C_INT_B, 2),
                            null, null, null);
                        ruleStack.Clear();
                        break;
                    case RULE:
                        {
                            RequireTool(tool);
                            int depth = entity.GetInt(C_DEPTH);
                            // A depth may be at most one deeper than the previous rule; depth 2
                            // straight after a depth-0 rule has no parent at depth 1 and throws.
                            if (depth > ruleStack.Count)
                                throw new FormatException("Rule without parent rule");
                            // Children get their parent through the constructor, so only roots are
                            // added to the tool below.
                            ExcelMappingNode parent = depth == 0 ? null : ruleStack[depth - 1];
                            var rule = new ExcelMappingNode(parent, entity.Get(C_NAME), entity.Get(C_TEXT2),
                                (MappingSubject)Enum.Parse(typeof(MappingSubject), entity.Get(C_SUBJECT)),
                                entity.Pairs(C_PROPERTY, C_TYPE).Select(p => new KeyValuePair<string, Type>(p.Item1, ResolveType(p.Item2))),
                                (ExcelMappingRange)Enum.Parse(typeof(ExcelMappingRange), entity.Get(C_RANGE)),
                                entity.GetInt(C_FLAG1) == 1,
                                entity.Pairs(C_PATTERN_NAME, C_PATTERN_VALUE).Select(p => (p.Item1, DecodeValue(p.Item2))),
                                entity.GetInt(C_INT_A), entity.GetInt(C_INT_B), entity.GetInt(C_INT_C), entity.GetInt(C_INT_D),
                                (TraversalStrategy)Enum.Parse(typeof(TraversalStrategy), entity.Get(C_STRATEGY)),
                                entity.GetInt(C_FLAG2) == 1);
                            if (depth == 0)
                                tool.InputRules.Add(rule);
                            // Drops deeper entries left by a finished branch. Trace for A0, B1,
                            // D2, C1: the stack goes [A], [A,B], [A,B,D], then C truncates it to
                            // [A] and becomes [A,C], so C's parent is A.
                            ruleStack.RemoveRange(depth, ruleStack.Count - depth);
                            ruleStack.Add(rule);
                            break;
                        }
                    case OUTPUT_RULE:
                        {
                            RequireTool(tool);
                            // The target parameter is passed as null; only its id is set
                            // afterwards, and the factory's RestoreDependencies links it later.
                            var rule = new ExcelUnmappingRule(entity.Get(C_NAME), ReadRange(entity), entity.GetInt(C_FLAG1) == 1,
                                entity.Pairs(C_PATTERN_NAME, C_PATTERN_VALUE).Select(p => (p.Item1, DecodeValue(p.Item2))),
                                entity.Pairs(C_PARAM_PATTERN_NAME, C_PARAM_PATTERN_VALUE).Select(p => (p.Item1, DecodeValue(p.Item2))),
                                null, entity.GetInt(C_TARGET_COLUMN), entity.GetInt(C_TARGET_ROW));
                            // A missing target id gives null, matching the writer, which leaves
                            // the line out for a null id.
                            rule.SetTargetParameterId(entity.Get(C_TARGET_ID, null));
                            tool.OutputRules.Add(rule);
                            break;
                        }
                    case RANGE_RULE:
                        RequireTool(tool);
                        tool.OutputRangeRules.Add(new KeyValuePair<DataToExcelMapping, Type>(ReadRange(entity), ResolveType(entity.Get(C_TYPE))));
                        break;
                    // A tool is added to the result only on its end entity, so a tool whose end is
                    // missing triggers the check after the loop.
                    case TOOL_END:
                        RequireTool(tool);
                        tools.Add(tool);
                        tool = null;
                        break;
                    // The closing entities carry no data and are skipped.
                    case ENDSEC:
                    case EOF:
                        break;
                    default:
                        // Any other entity kind makes the whole text invalid rather than being
                        // ignored.
                        throw new FormatException("Unknown entity " + entity.Kind);
                }
            }
            if (tool != null)
                throw new FormatException("Excel tool without end");

            return tools;
        }

        private static void RequireTool(ExcelTool tool)
        {
            if (tool == null)
                throw new FormatException("Rule outside of an Excel tool");
        }

        /// <summary>
        /// Reads the same codes that WriteRange writes: sheet name, column, row, column count and
        /// row count.
        /// </summary>
        private static DataToExcelMapping ReadRange(DXFEntity entity)
        {
            return new DataToExcelMapping(entity.Get(C_TEXT2), entity.GetInt(C_INT_A), entity.GetInt(C_INT_B),
                entity.GetInt(C_INT_C), entity.GetInt(C_INT_D));
        }

        #endregion
    }
}
