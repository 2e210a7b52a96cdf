using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SIMULTAN.Util
{
    /// <summary>
    /// Helper methods for WPF element trees and texts shown in WPF
    /// </summary>
    public static class XamlUtils
    {
        /// <summary>
        /// Walks up from an element to the first element of the given type. Visual elements are followed through the
        /// visual tree, content elements (e.g. a Run in a TextBlock) through the logical tree.
        /// </summary>
        /// <param name="element">The element to start at; it is returned when it is of type <typeparamref name="T"/> itself</param>
        /// <returns>The element, or null when there is none</returns>
        public static T FindParent<T>(this DependencyObject element) where T : DependencyObject
        {
            var current = element;
            while (current != null)
            {
                if (current is T found)
                    return found;
                current = GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Returns the element itself when it is part of the visual tree, otherwise its first logical parent that is.
        /// Mouse events report e.g. the Run inside a TextBlock as source; the visual tree can only be walked from the TextBlock.
        /// </summary>
        /// <returns>The visual element, or null when there is none</returns>
        public static DependencyObject FindParentOrSelfVisual(this DependencyObject element)
        {
            var current = element;
            while (current != null && !(current is Visual) && !(current is Visual3D))
                current = LogicalTreeHelper.GetParent(current);
            return current;
        }

        /// <summary>
        /// Escapes the characters WPF treats specially in texts of labels and headers: an underscore marks the access key
        /// and is not shown, so every underscore is doubled to show the text as it is.
        /// </summary>
        /// <returns>The text to put into a label or header</returns>
        public static string ReplaceSpecialCharacters(this string text)
        {
            return text?.Replace("_", "__");
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
            {
                var parent = VisualTreeHelper.GetParent(element);
                if (parent != null)
                    return parent;
            }
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
