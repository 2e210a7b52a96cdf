using ParameterStructure.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace ParameterStructure.EXCEL
{
    /// <summary>
    /// Reads properties of mapped items by name and compares them with the patterns of Excel rules.
    /// <para>Pattern rules: an empty text matches everything; a text containing '*' matches like a wildcard;
    /// any other text matches the same text and, for slots, the slot with any extension ("Wall" matches "Wall_01").
    /// Numbers and booleans match equal values. An enum pattern of value 0 (e.g. Undefined) matches every value of its type;
    /// otherwise flag enums match when all flags of the pattern are set, other enums match equal values. A geometry state matches when the relation type is the same (or the pattern's type is
    /// Undefined) and the realized state is the same.</para>
    /// </summary>
    public static class ExcelPatternMatching
    {
        /// <summary>
        /// True when the item matches all patterns. Patterns holding a <see cref="TraversalStrategy"/> or a rule
        /// are not property patterns and are ignored.
        /// </summary>
        /// <param name="item">The item (component, parameter, ...)</param>
        /// <param name="patterns">The patterns (property name, pattern value)</param>
        public static bool Matches(object item, IEnumerable<(string, object)> patterns)
        {
            if (patterns == null)
                return true;
            return patterns.All(p => Matches(item, p.Item1, p.Item2));
        }

        /// <summary>
        /// True when the property of the item matches the pattern
        /// </summary>
        /// <param name="propertyName">The name of the public property of the item</param>
        public static bool Matches(object item, string propertyName, object pattern)
        {
            if (pattern is TraversalStrategy || pattern is ExcelMappingNode)
                return true;
            if (!TryGetPropertyValue(item, propertyName, out var value))
                return false;
            return ValueMatches(value, pattern);
        }

        /// <summary>
        /// Reads a public instance property of an item by name
        /// </summary>
        /// <returns>False when the item is null or has no such readable property</returns>
        public static bool TryGetPropertyValue(object item, string propertyName, out object value)
        {
            value = null;
            if (item == null || string.IsNullOrEmpty(propertyName))
                return false;

            var property = item.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanRead || property.GetIndexParameters().Length > 0)
                return false;

            value = property.GetValue(item);
            return true;
        }

        /// <summary>
        /// Compares a property value with a pattern (see the class description)
        /// </summary>
        private static bool ValueMatches(object value, object pattern)
        {
            switch (pattern)
            {
                case null:
                    return value == null;
                case string text:
                    return TextMatches(value?.ToString() ?? string.Empty, text);
                case bool b:
                    return value is bool vb && vb == b;
                case GeometryRelationState state:
                    return value is GeometryRelationState vs &&
                        (state.Type == GeometryRelationType.Undefined || state.Type == vs.Type) &&
                        state.IsRealized == vs.IsRealized;
                case Enum e:
                    if (value == null || value.GetType() != e.GetType())
                        return false;
                    ulong p = Convert.ToUInt64(e, CultureInfo.InvariantCulture);
                    if (p == 0)
                        return true;
                    if (e.GetType().IsDefined(typeof(FlagsAttribute), false))
                        return (Convert.ToUInt64(value, CultureInfo.InvariantCulture) & p) == p;
                    return e.Equals(value);
                default:
                    if (IsNumber(pattern))
                        return IsNumber(value) && Math.Abs(Convert.ToDouble(pattern, CultureInfo.InvariantCulture)
                            - Convert.ToDouble(value, CultureInfo.InvariantCulture)) < 1e-9;
                    return pattern.Equals(value);
            }
        }

        private static bool TextMatches(string text, string pattern)
        {
            if (pattern.Length == 0 || text == pattern)
                return true;
            if (pattern.Contains("*"))
                return Regex.IsMatch(text, "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$");
            // slot without extension matches the slot with any extension, e.g. "Wall" matches "Wall_01"
            return text.StartsWith(pattern + "_0", StringComparison.Ordinal) && !pattern.Contains("_0");
        }

        /// <summary>
        /// True for the numeric value types
        /// </summary>
        public static bool IsNumber(object value)
        {
            return value is double || value is float || value is int || value is long || value is short
                || value is byte || value is decimal || value is uint || value is ulong || value is ushort || value is sbyte;
        }

        /// <summary>
        /// The display name of an item: its Name property when it has one, otherwise its text
        /// </summary>
        public static string ItemName(object item)
        {
            if (item == null)
                return string.Empty;
            if (TryGetPropertyValue(item, "Name", out var name) && name != null)
                return name.ToString();
            return item.ToString();
        }

        /// <summary>
        /// True for sequences that are written as several cells (all enumerables except text)
        /// </summary>
        internal static bool IsSequence(object value)
        {
            return value is IEnumerable && !(value is string);
        }
    }
}
