using ParameterStructure.Component;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ParameterStructure.Parameter
{
    /// <summary>
    /// The parameter library of a project: parameters that belong to no component and serve as templates. The list of
    /// the library is <see cref="ParameterRecord"/>.
    /// </summary>
    public class ParameterFactory
    {
        #region Export codes

        /// <summary>Group code that starts an entity; its value is the entity type</summary>
        public const int CODE_ENTITY_START = 0;
        /// <summary>Group code of the section name</summary>
        public const int CODE_SECTION_NAME = 2;
        /// <summary>Group code of the parameter name</summary>
        public const int CODE_NAME = 1;
        /// <summary>Group code of the unit</summary>
        public const int CODE_UNIT = 3;
        /// <summary>Group code of the category (integer value of <see cref="Category"/>)</summary>
        public const int CODE_CATEGORY = 4;
        /// <summary>Group code of the propagation (integer value of <see cref="InfoFlow"/>)</summary>
        public const int CODE_PROPAGATION = 5;
        /// <summary>Group code of the allowed operations (integer value of <see cref="ParameterOperations"/>)</summary>
        public const int CODE_OPERATIONS = 6;
        /// <summary>Group code of the text value</summary>
        public const int CODE_TEXT_VALUE = 7;
        /// <summary>Group code of the lower limit</summary>
        public const int CODE_VALUE_MIN = 40;
        /// <summary>Group code of the upper limit</summary>
        public const int CODE_VALUE_MAX = 41;
        /// <summary>Group code of the current value</summary>
        public const int CODE_VALUE_CURRENT = 42;
        /// <summary>Group code of the id of the value field the parameter points into (-1 for none)</summary>
        public const int CODE_VALUE_FIELD = 90;
        /// <summary>Group code of the id of the parameter</summary>
        public const int CODE_ID = 900;

        /// <summary>Entity type of a parameter</summary>
        public const string ENTITY_PARAMETER = "PARAMETER";
        /// <summary>Name of the section that holds the parameters</summary>
        public const string SECTION_PARAMETERS = "PARAMETERS";

        #endregion

        /// <summary>
        /// The parameters of the library
        /// </summary>
        public ObservableCollection<Parameter> ParameterRecord { get; } = new ObservableCollection<Parameter>();

        /// <summary>
        /// Creates a parameter with a name that is not used in the library yet ("Parameter", "Parameter (2)", ...) and adds it
        /// </summary>
        /// <returns>The new parameter</returns>
        public Parameter CreateParameter()
        {
            string name = "Parameter";
            int index = 1;
            while (this.ParameterRecord.Any(x => x.Name == name))
            {
                index++;
                name = string.Format(CultureInfo.InvariantCulture, "Parameter ({0})", index);
            }

            var parameter = new Parameter(name, "-", 0.0, ParameterOperations.All);
            this.ParameterRecord.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Adds a copy of a parameter to the library
        /// </summary>
        /// <param name="original">The parameter to copy</param>
        public Parameter CopyRecord(Parameter original)
        {
            if (original == null) throw new ArgumentNullException(nameof(original));
            var copy = new Parameter(original);
            this.ParameterRecord.Add(copy);
            return copy;
        }

        /// <summary>
        /// Removes the parameter with the id from the library
        /// </summary>
        /// <param name="id">The id of the parameter</param>
        /// <returns>False when the library does not contain it</returns>
        public bool DeleteRecord(long id)
        {
            var parameter = this.ParameterRecord.FirstOrDefault(x => x.ID == id);
            if (parameter == null)
                return false;
            this.ParameterRecord.Remove(parameter);
            return true;
        }

        /// <summary>
        /// Removes all parameters
        /// </summary>
        public void ClearRecord()
        {
            this.ParameterRecord.Clear();
        }

        /// <summary>
        /// Writes parameters as pairs of lines (group code, value): a section <see cref="SECTION_PARAMETERS"/> with one
        /// <see cref="ENTITY_PARAMETER"/> entity per parameter. Numbers use the invariant culture.
        /// </summary>
        /// <param name="parameters">The parameters to write</param>
        /// <param name="finalize">True to end the text with the end-of-file marker</param>
        public StringBuilder ExportRecord(List<Parameter> parameters, bool finalize)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var sb = new StringBuilder();
            Write(sb, CODE_ENTITY_START, "SECTION");
            Write(sb, CODE_SECTION_NAME, SECTION_PARAMETERS);
            foreach (var p in parameters.Where(x => x != null))
            {
                Write(sb, CODE_ENTITY_START, ENTITY_PARAMETER);
                Write(sb, CODE_ID, p.ID.ToString(CultureInfo.InvariantCulture));
                Write(sb, CODE_NAME, p.Name ?? string.Empty);
                Write(sb, CODE_UNIT, p.Unit ?? string.Empty);
                Write(sb, CODE_CATEGORY, ((int)p.Category).ToString(CultureInfo.InvariantCulture));
                Write(sb, CODE_PROPAGATION, ((int)p.Propagation).ToString(CultureInfo.InvariantCulture));
                Write(sb, CODE_OPERATIONS, ((int)p.AllowedOperations).ToString(CultureInfo.InvariantCulture));
                Write(sb, CODE_VALUE_MIN, p.ValueMin.ToString("R", CultureInfo.InvariantCulture));
                Write(sb, CODE_VALUE_MAX, p.ValueMax.ToString("R", CultureInfo.InvariantCulture));
                Write(sb, CODE_VALUE_CURRENT, p.ValueCurrent.ToString("R", CultureInfo.InvariantCulture));
                Write(sb, CODE_VALUE_FIELD, (p.MultiValuePointer?.ValueField?.ID ?? -1L).ToString(CultureInfo.InvariantCulture));
                Write(sb, CODE_TEXT_VALUE, (p.TextValue ?? string.Empty).Replace("\r", "").Replace("\n", "\\n"));
            }
            Write(sb, CODE_ENTITY_START, "ENDSEC");
            if (finalize)
                Write(sb, CODE_ENTITY_START, "EOF");
            return sb;
        }

        private static void Write(StringBuilder sb, int code, string value)
        {
            sb.AppendLine(code.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(value);
        }
    }
}
