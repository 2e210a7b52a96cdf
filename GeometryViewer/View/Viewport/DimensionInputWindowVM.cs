using HelixToolkit.Wpf.SharpDX;
using SIMULTAN.UI.Controls.MouseFollowWindow;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// One field of a dimension input window: shows a value that follows the mouse until the user types a value
    /// </summary>
    public class DimensionInputItemVM : SIMULTAN.UI.ViewModelBase
    {
        /// <summary>
        /// The current value (typed or set by the operation)
        /// </summary>
        public double Value
        {
            get { return this.value; }
            set { this.value = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(Text)); }
        }
        private double value;

        /// <summary>
        /// The text shown in the field: the typed text, or the formatted value
        /// </summary>
        public string Text => HasInput ? this.input : this.value.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// True when the user has typed into this field
        /// </summary>
        public bool HasInput => this.input != null;
        private string input = null;

        /// <summary>
        /// The visibility of the field
        /// </summary>
        public Visibility Visibility
        {
            get { return this.visibility; }
            set { this.visibility = value; NotifyPropertyChanged(); }
        }
        private Visibility visibility = Visibility.Visible;

        /// <summary>
        /// The text color of the field
        /// </summary>
        public Color Foreground
        {
            get { return this.foreground; }
            set { this.foreground = value; NotifyPropertyChanged(); }
        }
        private Color foreground = Colors.White;

        /// <summary>
        /// True for the field that receives typed characters
        /// </summary>
        public bool IsActive
        {
            get { return this.isActive; }
            internal set { this.isActive = value; NotifyPropertyChanged(); }
        }
        private bool isActive;

        /// <summary>
        /// Creates a new field
        /// </summary>
        /// <param name="value">The initial value</param>
        public DimensionInputItemVM(double value)
        {
            this.value = value;
        }

        /// <summary>
        /// The typed text, or null
        /// </summary>
        internal string Input => this.input;

        /// <summary>
        /// Sets the typed text (null clears it)
        /// </summary>
        /// <returns>True when the text parses to a value different from the current one (the value is taken then)</returns>
        internal bool SetInput(string text)
        {
            this.input = text;
            NotifyPropertyChanged(nameof(HasInput));
            NotifyPropertyChanged(nameof(Text));

            if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) && parsed != this.value)
            {
                Value = parsed;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The fields of a dimension input window
    /// </summary>
    public class DimensionInputVM : SIMULTAN.UI.ViewModelBase
    {
        /// <summary>
        /// The fields
        /// </summary>
        public ObservableCollection<DimensionInputItemVM> Items { get; }

        /// <summary>
        /// The index of the field that receives typed characters
        /// </summary>
        public int ActiveDimension
        {
            get { return this.activeDimension; }
            set
            {
                if (value < 0 || value >= Items.Count)
                    throw new ArgumentOutOfRangeException(nameof(value));

                this.activeDimension = value;
                for (int i = 0; i < Items.Count; i++)
                    Items[i].IsActive = i == value;
                NotifyPropertyChanged();
                DimensionChanged?.Invoke(this, new DimensionChangedEventArgs(value));
            }
        }
        private int activeDimension = 0;

        /// <summary>
        /// Raised when another field becomes active
        /// </summary>
        public event EventHandler<DimensionChangedEventArgs> DimensionChanged;

        /// <summary>
        /// Raised when the values change (set by the operation or typed by the user)
        /// </summary>
        public event EventHandler TransformationChanged;

        /// <summary>
        /// Creates the fields
        /// </summary>
        /// <param name="defaultValues">One initial value per field</param>
        public DimensionInputVM(IEnumerable<double> defaultValues)
        {
            Items = new ObservableCollection<DimensionInputItemVM>(defaultValues.Select(x => new DimensionInputItemVM(x)));
            if (Items.Count > 0)
                Items[0].IsActive = true;
        }

        /// <summary>
        /// Sets the values of all fields the user has not typed into and raises <see cref="TransformationChanged"/>
        /// </summary>
        /// <param name="values">One value per field</param>
        public void SetValues(List<double> values)
        {
            for (int i = 0; i < Math.Min(values.Count, Items.Count); i++)
            {
                if (!Items[i].HasInput)
                    Items[i].Value = values[i];
            }
            OnTransformationChanged();
        }

        /// <summary>
        /// Makes the next visible field active
        /// </summary>
        public void NextDimension()
        {
            for (int step = 1; step <= Items.Count; step++)
            {
                int index = (this.activeDimension + step) % Items.Count;
                if (Items[index].Visibility == Visibility.Visible)
                {
                    ActiveDimension = index;
                    return;
                }
            }
        }

        internal void OnTransformationChanged()
        {
            TransformationChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Base view model of the windows that follow the mouse during a transformation and show (or take by keyboard)
    /// its values. Tab switches to the next field, Space to the next mode, digits, '.', '-' and Backspace edit the
    /// active field.
    /// </summary>
    public abstract class DimensionInputWindowVM<T> : SIMULTAN.UI.ViewModelBase
    {
        /// <summary>
        /// The fields
        /// </summary>
        public DimensionInputVM Dimensions { get; }

        private readonly List<T> availableModes;

        /// <summary>
        /// The current mode
        /// </summary>
        public T Mode
        {
            get { return this.mode; }
            set
            {
                this.mode = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(ModeName));
                NotifyPropertyChanged(nameof(ModeToolTip));
                ModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        private T mode;

        /// <summary>
        /// The display name of the current mode
        /// </summary>
        public string ModeName => this.modeNames.TryGetValue(this.mode, out var names) ? names.Item1 : this.mode.ToString();

        /// <summary>
        /// The tool tip of the current mode
        /// </summary>
        public string ModeToolTip => this.modeNames.TryGetValue(this.mode, out var names) ? names.Item2 : string.Empty;

        /// <summary>
        /// Raised when the mode changes
        /// </summary>
        public event EventHandler ModeChanged;

        private readonly Dictionary<T, (string, string, string)> modeNames;

        /// <summary>
        /// Creates the view model
        /// </summary>
        /// <param name="viewport">The viewport (not needed by the fields)</param>
        /// <param name="defaultValues">One initial value per field</param>
        /// <param name="availableModes">The available modes, the first one is active</param>
        /// <param name="modeNames">Name and tool tip per mode</param>
        protected DimensionInputWindowVM(Viewport3DX viewport, List<double> defaultValues, List<T> availableModes,
            Dictionary<T, (string, string, string)> modeNames)
        {
            this.Dimensions = new DimensionInputVM(defaultValues);
            this.availableModes = availableModes;
            this.modeNames = modeNames ?? new Dictionary<T, (string, string, string)>();
            this.mode = availableModes[0];
        }

        /// <summary>
        /// Called when the mouse moves, before the values change (the operation moves the window); typed values are kept
        /// </summary>
        protected void MouseMove()
        {
        }

        /// <summary>
        /// Handles the keyboard input of the window
        /// </summary>
        /// <param name="args">The key event</param>
        public virtual void KeyDown(KeyEventArgs args)
        {
            var key = args.Key;
            if (key == Key.Tab)
            {
                Dimensions.NextDimension();
                args.Handled = true;
                return;
            }
            if (key == Key.Space)
            {
                Mode = availableModes[(availableModes.IndexOf(this.mode) + 1) % availableModes.Count];
                args.Handled = true;
                return;
            }

            var item = Dimensions.Items[Dimensions.ActiveDimension];
            string text = item.Input ?? string.Empty;
            string typed = null;
            if (key >= Key.D0 && key <= Key.D9)
                typed = (key - Key.D0).ToString(CultureInfo.InvariantCulture);
            else if (key >= Key.NumPad0 && key <= Key.NumPad9)
                typed = (key - Key.NumPad0).ToString(CultureInfo.InvariantCulture);
            else if (key == Key.OemPeriod || key == Key.Decimal || key == Key.OemComma)
                typed = ".";
            else if (key == Key.OemMinus || key == Key.Subtract)
                typed = "-";

            if (typed != null)
            {
                if (item.SetInput(text + typed))
                    Dimensions.OnTransformationChanged();
                args.Handled = true;
            }
            else if (key == Key.Back && text.Length > 0)
            {
                if (item.SetInput(text.Substring(0, text.Length - 1)))
                    Dimensions.OnTransformationChanged();
                args.Handled = true;
            }
        }
    }
}
