using System;
using System.Globalization;
using System.Xml;

namespace SIMULTAN.Util
{
    /// <summary>
    /// Helper methods for reading and writing simple XML settings files
    /// </summary>
    public static class XmlExtensions
    {
        /// <summary>
        /// Writes an element holding one value as text, e.g. &lt;Width&gt;1280.5&lt;/Width&gt;.
        /// Numbers are written in the invariant culture.
        /// </summary>
        /// <param name="key">Name of the element</param>
        /// <param name="value">The value. Null writes an empty element</param>
        public static void WriteKeyValue(this XmlWriter writer, string key, object value)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            writer.WriteStartElement(key);
            if (value != null)
                writer.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Looks for a node and hands its text to an action
        /// </summary>
        /// <param name="node">The node to search from</param>
        /// <param name="xpath">XPath of the node, relative to <paramref name="node"/>, e.g. "WindowState/Left"</param>
        /// <param name="action">Receives the inner text of the node</param>
        /// <returns>True when the node exists and the action was called, otherwise False</returns>
        public static bool LoadInnerText(this XmlNode node, string xpath, Action<string> action)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            var found = node.SelectSingleNode(xpath);
            if (found == null)
                return false;

            action(found.InnerText);
            return true;
        }
    }
}
