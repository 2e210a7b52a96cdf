using System;
using System.Windows.Input;

namespace SIMULTAN.Util
{
    /// <summary>
    /// Converts input gestures from and to culture independent texts. Texts with modifiers ("Ctrl+Shift+A") become a
    /// <see cref="KeyGesture"/>, texts of a single key ("M", "Delete") a <see cref="SingleKeyGesture"/>.
    /// </summary>
    public class CustomGestureConverter
    {
        private static readonly KeyGestureConverter keyGestureConverter = new KeyGestureConverter();
        private static readonly KeyConverter keyConverter = new KeyConverter();

        /// <summary>
        /// Creates a gesture from its text
        /// </summary>
        /// <param name="text">The text, e.g. "Ctrl+A" or "Delete"</param>
        /// <exception cref="ArgumentException">When the text does not describe a gesture</exception>
        public static InputGesture FromInvariantString(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                throw new ArgumentException("The gesture text is empty", nameof(text));

            text = text.Trim();
            try
            {
                // A '+' separates modifiers from the key, unless the key itself is '+' at the end
                if (text.Length > 1 && text.Substring(0, text.Length - 1).Contains("+"))
                    return (KeyGesture)keyGestureConverter.ConvertFromInvariantString(text);

                return new SingleKeyGesture((Key)keyConverter.ConvertFromInvariantString(text));
            }
            catch (NotSupportedException e)
            {
                throw new ArgumentException(string.Format("\"{0}\" is no valid gesture", text), nameof(text), e);
            }
        }

        /// <summary>
        /// Returns the text of a gesture, which <see cref="FromInvariantString(string)"/> turns back into the gesture
        /// </summary>
        /// <param name="gesture">A <see cref="KeyGesture"/> or a <see cref="SingleKeyGesture"/></param>
        public static string ToInvariantString(InputGesture gesture)
        {
            if (gesture is KeyGesture keyGesture)
                return keyGestureConverter.ConvertToInvariantString(keyGesture);
            if (gesture is SingleKeyGesture single)
                return keyConverter.ConvertToInvariantString(single.Key);
            throw new NotSupportedException(string.Format("Gestures of type {0} cannot be converted", gesture?.GetType().Name ?? "null"));
        }
    }
}
