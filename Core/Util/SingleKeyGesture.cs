using System.Windows.Input;

namespace SIMULTAN.Util
{
    /// <summary>
    /// A gesture of a single key pressed without modifier keys. Unlike <see cref="KeyGesture"/> it accepts every key,
    /// including letters and digits.
    /// </summary>
    public class SingleKeyGesture : InputGesture
    {
        public Key Key { get; }

        /// <summary>
        /// Creates a new gesture
        /// </summary>
        public SingleKeyGesture(Key key)
        {
            this.Key = key;
        }

        /// <summary>
        /// Returns whether the input is a press of <see cref="Key"/> while no modifier key is held
        /// </summary>
        /// <param name="targetElement">The target of the input</param>
        /// <param name="inputEventArgs">The input</param>
        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            var keyArgs = inputEventArgs as KeyEventArgs;
            if (keyArgs == null)
                return false;

            // With a held Alt key WPF reports the key as System key
            var key = keyArgs.Key == Key.System ? keyArgs.SystemKey : keyArgs.Key;
            return key == this.Key && Keyboard.Modifiers == ModifierKeys.None;
        }
    }
}
