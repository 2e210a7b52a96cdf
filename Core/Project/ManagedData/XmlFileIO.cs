/*
 * Shared XML helpers for the managed files. Write and Read turn file-system and parse failures
 * into ProjectIOException. The attribute helpers return a fallback when an attribute is missing
 * but let a present, malformed value throw. Numbers use invariant culture, and lists are joined
 * with semicolons.
 */
using SIMULTAN.Project.ProjectUtils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace SIMULTAN.Project.ManagedData
{
    /// <summary>
    /// Reading and writing of the XML files the managed files of a project consist of
    /// </summary>
    internal static class XmlFileIO
    {
        /// <summary>
        /// Writes an XML document (UTF-8). An existing file is replaced.
        /// </summary>
        internal static void Write(FileInfo file, XElement root)
        {
            // UTF-8 without a byte order mark, indented.
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            try
            {
                // XmlWriter.Create replaces an existing file, and disposing the writer flushes it.
                // Only IO and access errors are wrapped.
                using (var writer = XmlWriter.Create(file.FullName, settings))
                {
                    new XDocument(root).Save(writer);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new ProjectIOException(file.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }
        }

        /// <summary>
        /// Reads an XML file and checks the name of its root element
        /// </summary>
        /// <exception cref="ProjectIOException">The file does not exist, cannot be read or is not of the expected kind</exception>
        internal static XElement Read(FileInfo file, string rootName)
        {
            // Checked first so that a missing file gets its own error code.
            if (!File.Exists(file.FullName))
                throw new ProjectIOException(file.FullName, "The file does not exist", ProjectErrCode.ERR_FILE_NOT_FOUND_ON_OPEN, false, null);

            XDocument doc;
            try
            {
                // XmlException covers malformed XML.
                doc = XDocument.Load(file.FullName);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is XmlException)
            {
                throw new ProjectIOException(file.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }

            // Only the local name is compared, so a namespace on the root is ignored.
            if (doc.Root == null || doc.Root.Name.LocalName != rootName)
                throw new ProjectIOException(file.FullName, string.Format("The file is no {0} file", rootName), ProjectErrCode.ERR_ON_FILE_OPEN, false, null);
            return doc.Root;
        }

        internal static string ToText(double value)
        {
            // "R" gives text that parses back to the same double, for example 0.1 stays "0.1".
            // Invariant culture keeps '.' as the decimal point, so ';' and ',' stay free as
            // separators.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        internal static string ToText(IEnumerable<double> values)
        {
            // For [1, 2.5] the result is "1;2.5"; an empty sequence gives "".
            return string.Join(";", values.Select(ToText));
        }

        internal static double ToDouble(string text)
        {
            // NumberStyles.Float accepts a sign, an exponent and surrounding whitespace, but no
            // thousands separators.
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        internal static List<double> ToDoubles(string text)
        {
            // Null or empty text gives an empty list, matching ToText of an empty sequence. Text
            // like "1;;2" throws FormatException on the empty part.
            if (string.IsNullOrEmpty(text))
                return new List<double>();
            return text.Split(';').Select(ToDouble).ToList();
        }

        internal static string Attr(XElement element, string name, string fallback = "")
        {
            var a = element.Attribute(name);
            // The fallback is used only when the attribute is missing; an empty attribute returns
            // "".
            return a == null ? fallback : a.Value;
        }

        internal static long AttrLong(XElement element, string name, long fallback = 0)
        {
            var a = element.Attribute(name);
            // Non-numeric text throws FormatException, and too large a value throws
            // OverflowException.
            return a == null ? fallback : long.Parse(a.Value, CultureInfo.InvariantCulture);
        }

        internal static int AttrInt(XElement element, string name, int fallback = 0)
        {
            var a = element.Attribute(name);
            return a == null ? fallback : int.Parse(a.Value, CultureInfo.InvariantCulture);
        }

        internal static double AttrDouble(XElement element, string name, double fallback = 0.0)
        {
            var a = element.Attribute(name);
            return a == null ? fallback : ToDouble(a.Value);
        }

        internal static bool AttrBool(XElement element, string name)
        {
            var a = element.Attribute(name);
            // A missing attribute gives false. bool.Parse accepts "true"/"false" in any case, but
            // "1" throws.
            return a != null && bool.Parse(a.Value);
        }

        internal static Guid AttrGuid(XElement element, string name)
        {
            var a = element.Attribute(name);
            // There is no fallback parameter: a missing attribute always gives Guid.Empty.
            return a == null ? Guid.Empty : Guid.Parse(a.Value);
        }

        internal static T AttrEnum<T>(XElement element, string name, T fallback) where T : struct
        {
            var a = element.Attribute(name);
            if (a == null)
                return fallback;
            // Enum.Parse is case-sensitive here. It throws ArgumentException for an unknown name
            // and also accepts numeric text.
            return (T)Enum.Parse(typeof(T), a.Value);
        }
    }
}
