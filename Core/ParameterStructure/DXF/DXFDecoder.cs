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
            var entities = DXFEntity.Parse(text, x => x);
            if (entities.Count == 0 || entities[0].Kind != "SECTION" ||
                entities[0].Get(ParameterFactory.CODE_SECTION_NAME) != ParameterFactory.SECTION_PARAMETERS)
                throw new FormatException("The file holds no parameter record");

            var result = new List<ParameterType>();
            foreach (var entity in entities.Skip(1))
            {
                if (entity.Kind == "ENDSEC")
                    return result;
                if (entity.Kind != ParameterFactory.ENTITY_PARAMETER)
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Unknown entity {0}", entity.Kind));
                result.Add(this.ReadParameter(entity));
            }
            throw new FormatException("The parameter record has no end");
        }

        private ParameterType ReadParameter(DXFEntity entity)
        {
            var parameter = new ParameterType(string.Empty, string.Empty, 0.0, ParameterOperations.All);
            long valueFieldId = -1;

            foreach (var pair in entity.Entries)
            {
                switch (pair.code)
                {
                    case ParameterFactory.CODE_NAME:
                        parameter.Name = pair.value;
                        break;
                    case ParameterFactory.CODE_UNIT:
                        parameter.Unit = pair.value;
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
                        parameter.TextValue = pair.value.Replace("\\n", "\n");
                        break;
                    case ParameterFactory.CODE_ID:
                        // checked, but not kept: the parameter has a new id
                        ParseLong(pair);
                        break;
                    default:
                        throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Unknown group code {0} in parameter {1}", pair.code, parameter.Name));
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

        #region Values

        private static int ParseInt((int code, string value) pair)
        {
            if (!int.TryParse(pair.value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                throw InvalidValue(pair);
            return value;
        }

        private static long ParseLong((int code, string value) pair)
        {
            if (!long.TryParse(pair.value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value))
                throw InvalidValue(pair);
            return value;
        }

        private static double ParseDouble((int code, string value) pair)
        {
            if (!double.TryParse(pair.value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                throw InvalidValue(pair);
            return value;
        }

        private static FormatException InvalidValue((int code, string value) pair)
        {
            return new FormatException(string.Format(CultureInfo.InvariantCulture, "Group code {0}: invalid value \"{1}\"", pair.code, pair.value));
        }

        #endregion
    }
}
