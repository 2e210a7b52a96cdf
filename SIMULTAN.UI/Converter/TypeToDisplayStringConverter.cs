using System;
using System.Linq;

namespace SIMULTAN.UI.Converter
{
    /// <summary>
    /// Converts a type into a short name for the user (e.g. "Text" for <see cref="string"/>, "Number" for <see cref="double"/>)
    /// </summary>
    public static class TypeToDisplayStringConverter
    {
        /// <summary>
        /// Returns the name of a type for the user
        /// </summary>
        /// <returns>The name, or an empty string for null</returns>
        public static string Convert(Type type)
        {
            if (type == null)
                return string.Empty;

            var nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null)
                return Convert(nullable);

            if (type == typeof(string))
                return "Text";
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                return "Number";
            if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(uint) || type == typeof(ulong))
                return "Integer";
            if (type == typeof(bool))
                return "Boolean";
            if (type.IsGenericType)
                return type.Name.Substring(0, type.Name.IndexOf('`')) + "<" + string.Join(", ", type.GetGenericArguments().Select(Convert)) + ">";
            return type.Name;
        }
    }
}
