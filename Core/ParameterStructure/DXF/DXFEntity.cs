using System;
using System.Collections.Generic;
using System.Globalization;

namespace ParameterStructure.DXF
{
    /// <summary>
    /// An entity of the texts the program writes as pairs of lines (integer group code, value): the value of the code 0
    /// that starts it and the pairs that follow up to the next code 0
    /// </summary>
    internal class DXFEntity
    {
        /// <summary>
        /// The value of the code 0 that starts the entity
        /// </summary>
        internal string Kind;

        /// <summary>
        /// The pairs of the entity, in the order of the text
        /// </summary>
        internal List<(int code, string value)> Entries = new List<(int, string)>();

        /// <summary>
        /// The value of the first entry with the code, or the fallback when there is none
        /// </summary>
        internal string Get(int code, string fallback = "")
        {
            foreach (var e in this.Entries)
                if (e.code == code)
                    return e.value;
            return fallback;
        }

        /// <summary>
        /// The value of the first entry with the code as integer, or the fallback when there is none
        /// </summary>
        internal int GetInt(int code, int fallback = 0)
        {
            var text = this.Get(code, null);
            return text == null ? fallback : int.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The values of each entry with the first code that is directly followed by an entry with the second code
        /// </summary>
        internal IEnumerable<(string, string)> Pairs(int firstCode, int secondCode)
        {
            for (int i = 0; i < this.Entries.Count - 1; i++)
                if (this.Entries[i].code == firstCode && this.Entries[i + 1].code == secondCode)
                    yield return (this.Entries[i].value, this.Entries[i + 1].value);
        }

        /// <summary>
        /// Splits a text into its entities. A last pair with an empty code line ends the text.
        /// </summary>
        /// <param name="decode">Turns a value line into the value</param>
        /// <exception cref="FormatException">A code line is no integer, or a pair comes before the first entity</exception>
        internal static List<DXFEntity> Parse(string text, Func<string, string> decode)
        {
            var lines = text.Replace("\r\n", "\n").Split('\n');
            var entities = new List<DXFEntity>();
            DXFEntity current = null;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                if (lines[i].Trim().Length == 0 && i + 1 == lines.Length - 1)
                    break;
                if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
                    throw new FormatException(string.Format("Invalid code in line {0}", i + 1));
                string value = decode(lines[i + 1]);
                if (code == 0)
                {
                    current = new DXFEntity { Kind = value };
                    entities.Add(current);
                }
                else
                {
                    if (current == null)
                        throw new FormatException("Value before the first entity");
                    current.Entries.Add((code, value));
                }
            }
            return entities;
        }
    }
}
