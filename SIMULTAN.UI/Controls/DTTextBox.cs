using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SIMULTAN.UI.Controls
{
    /// <summary>
    /// Compares strings ordinally
    /// </summary>
    public class StringComparer : IEqualityComparer<string>
    {
        /// <inheritdoc />
        public bool Equals(string x, string y) => string.Equals(x, y, StringComparison.Ordinal);
        /// <inheritdoc />
        public int GetHashCode(string obj) => obj == null ? 0 : obj.GetHashCode();
    }

    /// <summary>
    /// Compares doubles; NaN equals NaN
    /// </summary>
    public class DoubleComparer : IEqualityComparer<double>
    {
        /// <inheritdoc />
        public bool Equals(double x, double y) => x.Equals(y);
        /// <inheritdoc />
        public int GetHashCode(double obj) => obj.GetHashCode();
    }

    /// <summary>
    /// A text box that edits a value of type <typeparamref name="TValue"/>. The text is turned into the value when the user
    /// presses Enter or leaves the text box; <see cref="ValueChanged"/> is raised when this has changed the value according to
    /// <typeparamref name="TComparer"/>. Text that cannot be converted restores the text of the current value.
    /// </summary>
    /// <typeparam name="TComparer">Decides whether two values are equal</typeparam>
    public abstract class DTTextBoxBase<TValue, TComparer> : TextBox where TComparer : IEqualityComparer<TValue>, new()
    {
        /// <summary>
        /// Event arguments of <see cref="ValueChanged"/>
        /// </summary>
        public class ValueChangedEventArgs : EventArgs
        {
            /// <summary>The value before the change</summary>
            public TValue OldValue { get; }
            /// <summary>The new value</summary>
            public TValue NewValue { get; }

            public ValueChangedEventArgs(TValue oldValue, TValue newValue)
            {
                this.OldValue = oldValue;
                this.NewValue = newValue;
            }
        }

        /// <summary>
        /// Raised when the user has changed <see cref="Value"/> (not when it is set in code or by a binding)
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        private static readonly TComparer comparer = new TComparer();
        private bool isUpdatingText = false;

        /// <summary>
        /// The value shown in the text box
        /// </summary>
        public TValue Value
        {
            get { return (TValue)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(TValue), typeof(DTTextBoxBase<TValue, TComparer>),
                new FrameworkPropertyMetadata(default(TValue), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((DTTextBoxBase<TValue, TComparer>)d).OnValueChanged((TValue)e.NewValue)));

        private void OnValueChanged(TValue newValue)
        {
            this.isUpdatingText = true;
            this.Text = this.ToText(newValue);
            this.isUpdatingText = false;
        }

        /// <summary>
        /// Converts a value into the text shown
        /// </summary>
        protected abstract string ToText(TValue value);

        /// <summary>
        /// Converts a text into a value
        /// </summary>
        protected abstract bool TryParse(string text, out TValue value);

        /// <summary>
        /// Takes over the text as the new value, or restores the text when it cannot be converted
        /// </summary>
        public void Commit()
        {
            if (this.isUpdatingText)
                return;

            if (this.TryParse(this.Text, out var value))
            {
                if (!comparer.Equals(value, this.Value))
                {
                    var oldValue = this.Value;
                    this.Value = value;
                    this.ValueChanged?.Invoke(this, new ValueChangedEventArgs(oldValue, value));
                }
            }
            else
            {
                this.isUpdatingText = true;
                this.Text = this.ToText(this.Value);
                this.isUpdatingText = false;
            }
        }

        /// <inheritdoc />
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.Commit();
                e.Handled = true;
            }
            // Escape restores the value; a box that only binds Text leaves Escape to its window
            else if (e.Key == Key.Escape && !BindingOperations.IsDataBound(this, TextProperty))
            {
                this.isUpdatingText = true;
                this.Text = this.ToText(this.Value);
                this.isUpdatingText = false;
                e.Handled = true;
            }
            else
                base.OnKeyDown(e);
        }

        /// <inheritdoc />
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            this.Commit();
            base.OnLostKeyboardFocus(e);
        }
    }

    /// <summary>
    /// A text box that edits a string value (see <see cref="DTTextBoxBase{TValue, TComparer}"/>)
    /// </summary>
    public class DTTextBox : DTTextBoxBase<string, StringComparer>
    {
        /// <inheritdoc />
        protected override string ToText(string value) => value ?? string.Empty;

        /// <inheritdoc />
        protected override bool TryParse(string text, out string value)
        {
            value = text;
            return true;
        }
    }

    /// <summary>
    /// A text box that edits a double value in the format of the current culture (see <see cref="DTTextBoxBase{TValue, TComparer}"/>)
    /// </summary>
    public class DoubleTextBox : DTTextBoxBase<double, DoubleComparer>
    {
        /// <inheritdoc />
        protected override string ToText(double value) => value.ToString(CultureInfo.CurrentCulture);

        /// <inheritdoc />
        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }
    }
}
