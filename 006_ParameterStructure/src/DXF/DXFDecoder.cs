using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using ParameterStructure.Parameter;
using ParameterStructure.Values;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ParameterType = ParameterStructure.Parameter.Parameter;

namespace ParameterStructure.DXF
{
    /// <summary>
    /// Reads the files that the program exports as pairs of lines (group code, value) back into a record of the open
    /// project: a parameter record (written by <see cref="ParameterFactory.ExportRecord"/>) into a
    /// <see cref="ParameterFactory"/>, or an Excel tool library (written by <see cref="ExcelToolFactory.Export"/>) into an
    /// <see cref="ExcelToolFactory"/>. The constructor decides which of the two the decoder reads.
    /// </summary>
    public class DXFDecoder
    {
        private readonly MultiValueFactory multiValueFactory;
        private readonly ParameterFactory parameterFactory;
        private readonly ExcelToolFactory excelToolFactory;

        /// <summary>
        /// True when the last call of <see cref="LoadFromFile"/> read the whole file and added its content to the record.
        /// False before the first call and after a call that failed (then the record is unchanged), e.g. for a file that
        /// is no Excel tool library: the tool import checks this instead of catching.
        /// </summary>
        public bool HasValidData { get; private set; }

        #region Construction

        /// <summary>
        /// Creates a decoder that reads parameter records into a parameter factory
        /// </summary>
        /// <param name="multiValueFactory">The value fields of the project. A parameter that pointed into a value field
        /// gets a new pointer into the field with the same id; may be null, then no parameter gets a pointer.</param>
        /// <param name="parameterFactory">The parameter factory the read parameters are added to</param>
        public DXFDecoder(MultiValueFactory multiValueFactory, ParameterFactory parameterFactory)
        {
            if (parameterFactory == null)
                throw new ArgumentNullException(nameof(parameterFactory));
            this.multiValueFactory = multiValueFactory;
            this.parameterFactory = parameterFactory;
        }

        /// <summary>
        /// Creates a decoder that reads Excel tool libraries into an Excel tool factory
        /// </summary>
        /// <param name="excelToolFactory">The factory the read tools are registered in</param>
        public DXFDecoder(ExcelToolFactory excelToolFactory)
        {
            if (excelToolFactory == null)
                throw new ArgumentNullException(nameof(excelToolFactory));
            this.excelToolFactory = excelToolFactory;
        }

        #endregion

        /// <summary>
        /// Reads a file and adds its content to the record of the decoder. The file is read completely before anything is
        /// added, so a file that cannot be read leaves the record unchanged.
        /// </summary>
        /// <param name="fileName">The path of the file</param>
        /// <param name="replaceExisting">True to remove the parameters (or tools) that the record holds before the read ones
        /// are added; false to add the read ones to those already there (an import)</param>
        /// <exception cref="FormatException">The file is no parameter record, or a value in it cannot be read (the
        /// parameter import shows this message)</exception>
        /// <exception cref="IOException">The file cannot be read</exception>
        public void LoadFromFile(string fileName, bool replaceExisting)
        {
            this.HasValidData = false;
            string text = File.ReadAllText(fileName, Encoding.UTF8);

            if (this.parameterFactory != null)
            {
                var parameters = this.ReadParameterRecord(text);
                if (replaceExisting)
                    this.parameterFactory.ClearRecord();
                foreach (var parameter in parameters)
                    this.parameterFactory.ParameterRecord.Add(parameter);
            }
            else
            {
                var existing = this.excelToolFactory.RegisteredTools.ToList();
                try
                {
                    // Import reads all tools before it registers any of them
                    this.excelToolFactory.Import(text);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                {
                    // No Excel tool library: reported through HasValidData
                    return;
                }
                if (replaceExisting)
                    existing.ForEach(x => this.excelToolFactory.RemoveExcelTool(x));
            }

            this.HasValidData = true;
        }

        #region Parameter record

        /// <summary>
        /// Reads the parameters of a parameter record. The read parameters get new ids, so that they never clash with the
        /// parameters of the project (the ids in the file are those of the exporting project).
        /// </summary>
        private List<ParameterType> ReadParameterRecord(string text)
        {
            var pairs = ReadPairs(text);
            if (pairs.Count < 2 || pairs[0].Code != ParameterFactory.CODE_ENTITY_START || pairs[0].Value != "SECTION" ||
                pairs[1].Code != ParameterFactory.CODE_SECTION_NAME || pairs[1].Value != ParameterFactory.SECTION_PARAMETERS)
                throw new FormatException("The file holds no parameter record");

            var result = new List<ParameterType>();
            bool ended = false;
            int i = 2;
            while (i < pairs.Count && !ended)
            {
                var entity = pairs[i];
                if (entity.Code != ParameterFactory.CODE_ENTITY_START)
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Line {0}: an entity was expected", entity.Line));

                // the entries of the entity run up to the next entity start
                int next = i + 1;
                while (next < pairs.Count && pairs[next].Code != ParameterFactory.CODE_ENTITY_START)
                    next++;

                if (entity.Value == ParameterFactory.ENTITY_PARAMETER)
                    result.Add(this.ReadParameter(pairs, i + 1, next));
                else if (entity.Value == "ENDSEC")
                    ended = true;
                else
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Line {0}: unknown entity {1}", entity.Line, entity.Value));
                i = next;
            }

            if (!ended)
                throw new FormatException("The parameter record has no end");
            return result;
        }

        private ParameterType ReadParameter(List<CodePair> pairs, int start, int end)
        {
            var parameter = new ParameterType(string.Empty, string.Empty, 0.0, ParameterOperations.All);
            long valueFieldId = -1;

            for (int i = start; i < end; i++)
            {
                var pair = pairs[i];
                switch (pair.Code)
                {
                    case ParameterFactory.CODE_NAME:
                        parameter.Name = pair.Value;
                        break;
                    case ParameterFactory.CODE_UNIT:
                        parameter.Unit = pair.Value;
                        break;
                    case ParameterFactory.CODE_CATEGORY:
                        parameter.Category = (Category)ParseInt(pair);
                        break;
                    case ParameterFactory.CODE_PROPAGATION:
                        parameter.Propagation = (InfoFlow)ParseInt(pair);
                        break;
                    case ParameterFactory.CODE_OPERATIONS:
                        parameter.AllowedOperations = (ParameterOperations)ParseInt(pair);
                        break;
                    case ParameterFactory.CODE_VALUE_MIN:
                        parameter.ValueMin = ParseDouble(pair);
                        break;
                    case ParameterFactory.CODE_VALUE_MAX:
                        parameter.ValueMax = ParseDouble(pair);
                        break;
                    case ParameterFactory.CODE_VALUE_CURRENT:
                        parameter.ValueCurrent = ParseDouble(pair);
                        break;
                    case ParameterFactory.CODE_VALUE_FIELD:
                        valueFieldId = ParseLong(pair);
                        break;
                    case ParameterFactory.CODE_TEXT_VALUE:
                        parameter.TextValue = pair.Value.Replace("\\n", "\n");
                        break;
                    case ParameterFactory.CODE_ID:
                        // checked, but not kept: the parameter has a new id
                        ParseLong(pair);
                        break;
                    default:
                        throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Line {0}: unknown group code {1}", pair.Line, pair.Code));
                }
            }

            if (valueFieldId >= 0 && this.multiValueFactory != null)
            {
                var field = this.multiValueFactory.GetByID(valueFieldId);
                if (field != null)
                    parameter.MultiValuePointer = field.CreateNewPointer();
            }
            return parameter;
        }

        #endregion

        #region Code/value pairs

        private struct CodePair
        {
            public int Code;
            public string Value;
            public int Line;
        }

        /// <summary>
        /// Splits the text into pairs of lines (code, value). Empty lines at the end are left out.
        /// </summary>
        private static List<CodePair> ReadPairs(string text)
        {
            var lines = text.Replace("\r\n", "\n").Split('\n').ToList();
            while (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
                lines.RemoveAt(lines.Count - 1);
            if (lines.Count % 2 != 0)
                throw new FormatException("The file ends with a group code without value");

            var pairs = new List<CodePair>(lines.Count / 2);
            for (int i = 0; i < lines.Count; i += 2)
            {
                if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Line {0}: invalid group code", i + 1));
                pairs.Add(new CodePair { Code = code, Value = lines[i + 1], Line = i + 1 });
            }
            return pairs;
        }

        private static int ParseInt(CodePair pair)
        {
            if (!int.TryParse(pair.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                throw InvalidValue(pair);
            return value;
        }

        private static long ParseLong(CodePair pair)
        {
            if (!long.TryParse(pair.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value))
                throw InvalidValue(pair);
            return value;
        }

        private static double ParseDouble(CodePair pair)
        {
            if (!double.TryParse(pair.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                throw InvalidValue(pair);
            return value;
        }

        private static FormatException InvalidValue(CodePair pair)
        {
            return new FormatException(string.Format(CultureInfo.InvariantCulture, "Line {0}: invalid value \"{1}\"", pair.Line, pair.Value));
        }

        #endregion
    }
}
