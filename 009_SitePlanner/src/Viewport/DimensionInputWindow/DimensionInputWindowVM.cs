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

namespace SitePlanner.Viewport.DimensionInputWindow
{
    /// <summary>
    /// Positioning modes offered by the dimension input window.
    /// </summary>
    public enum PositionModeEnum
    {
        RelativeNorth, RelativeEast, Relative, Absolute
    }

    public enum RotateModeEnum
    {
        Relative
    }

    /// <summary>
    /// One input field of a <see cref="DimensionInputVM"/>: a value that follows the mouse until the user types one
    /// </summary>
    public class DimensionInputItemVM : SIMULTAN.UI.ViewModelBase
    {
        /// <summary>
        /// The value of the field
        /// </summary>
        public double Value
        {
            get { return value; }
            set { this.value = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(Text)); }
        }
        private double value;

        /// <summary>
        /// The text shown: what the user typed, or the value
        /// </summary>
        public string Text => HasInput ? input : value.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// True when the user has typed into the field; the value then no longer follows the mouse
        /// </summary>
        public bool HasInput => input != null;
        private string input = null;

        /// <summary>
        /// Whether the field is shown
        /// </summary>
        public Visibility Visibility
        {
            get { return visibility; }
            set { visibility = value; NotifyPropertyChanged(); }
        }
        private Visibility visibility = Visibility.Visible;

        /// <summary>
        /// The colour of the field's text (e.g. the colour of the axis)
        /// </summary>
        public Color Foreground
        {
            get { return foreground; }
            set { foreground = value; NotifyPropertyChanged(); }
        }
        private Color foreground = Colors.White;

        /// <summary>
        /// True for the field that takes typed input
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            internal set { isActive = value; NotifyPropertyChanged(); }
        }
        private bool isActive;

        /// <summary>
        /// Creates a field
        /// </summary>
        /// <param name="value">The initial value</param>
        public DimensionInputItemVM(double value)
        {
            this.value = value;
        }

        /// <summary>
        /// Sets the typed text; the value changes when the text is a number
        /// </summary>
        /// <returns>True when the value changed</returns>
        internal bool SetInput(string text)
        {
            input = text;
            NotifyPropertyChanged(nameof(HasInput));
            NotifyPropertyChanged(nameof(Text));
            if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
            {
                if (parsed != value)
                {
                    Value = parsed;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The typed text, null when there is none
        /// </summary>
        internal string Input => input;
    }

    /// <summary>
    /// The input fields of a dimension input window
    /// </summary>
    public class DimensionInputVM : SIMULTAN.UI.ViewModelBase
    {
        /// <summary>
        /// The fields
        /// </summary>
        public ObservableCollection<DimensionInputItemVM> Items { get; }

        /// <summary>
        /// The index of the field that takes typed input. Setting it raises <see cref="DimensionChanged"/>.
        /// </summary>
        public int ActiveDimension
        {
            get { return activeDimension; }
            set
            {
                if (value < 0 || value >= Items.Count)
                    throw new ArgumentOutOfRangeException(nameof(value));
                activeDimension = value;
                for (int i = 0; i < Items.Count; i++)
                    Items[i].IsActive = i == value;
                NotifyPropertyChanged();
                DimensionChanged?.Invoke(this, new DimensionChangedEventArgs(value));
            }
        }
        private int activeDimension;

        /// <summary>
        /// Raised when another field becomes active
        /// </summary>
        public event EventHandler<DimensionChangedEventArgs> DimensionChanged;

        /// <summary>
        /// Raised when the values changed (typed by the user or set by <see cref="SetValues"/>)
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
        /// Sets the values of the fields the user has not typed into, and raises <see cref="TransformationChanged"/>
        /// </summary>
        /// <param name="values">One value per field (missing ones stay)</param>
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
        /// Drops all typed input, so the fields follow the mouse again
        /// </summary>
        public void ClearInput()
        {
            foreach (var item in Items.Where(x => x.HasInput))
                item.SetInput(null);
        }

        /// <summary>
        /// Makes the next shown field active (after the last one, the first)
        /// </summary>
        public void NextDimension()
        {
            for (int step = 1; step <= Items.Count; step++)
            {
                int index = (activeDimension + step) % Items.Count;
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
    /// Base of the view models of the windows that follow the mouse during a viewport operation. They show the
    /// operation's values in input fields (<see cref="Dimensions"/>) that follow the mouse until the user types exact
    /// values: digits, '.', '-' and Backspace edit the active field, Tab moves to the next field, Space switches to the
    /// next mode. Moving the mouse drops the typed values again.
    /// </summary>
    /// <typeparam name="T">The type of the modes</typeparam>
    public abstract class DimensionInputWindowVM<T> : SIMULTAN.UI.ViewModelBase
    {
        /// <summary>
        /// The viewport of the operation
        /// </summary>
        public Viewport3DX Viewport { get; }

        /// <summary>
        /// The input fields
        /// </summary>
        public DimensionInputVM Dimensions { get; }

        /// <summary>
        /// The modes that can be chosen
        /// </summary>
        public List<T> AvailableModes { get; }

        /// <summary>
        /// The active mode (the first available one at the start). Setting it raises <see cref="ModeChanged"/>.
        /// </summary>
        public T Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(ModeName));
                NotifyPropertyChanged(nameof(ModeToolTip));
                ModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        private T mode;

        /// <summary>
        /// The name of the active mode
        /// </summary>
        public string ModeName => modeNames.TryGetValue(mode, out var names) ? names.Item1 : mode.ToString();

        /// <summary>
        /// The description of the active mode
        /// </summary>
        public string ModeToolTip => modeNames.TryGetValue(mode, out var names) ? names.Item2 : string.Empty;

        /// <summary>
        /// Raised when the mode changed
        /// </summary>
        public event EventHandler ModeChanged;

        private readonly Dictionary<T, (string, string, string)> modeNames;

        /// <summary>
        /// Creates the view model
        /// </summary>
        /// <param name="viewport">The viewport of the operation</param>
        /// <param name="defaultValues">One initial value per input field</param>
        /// <param name="availableModes">The modes that can be chosen (at least one)</param>
        /// <param name="modeNames">Name, description and icon key of each mode</param>
        protected DimensionInputWindowVM(Viewport3DX viewport, List<double> defaultValues, List<T> availableModes,
            Dictionary<T, (string, string, string)> modeNames)
        {
            if (availableModes == null || availableModes.Count == 0)
                throw new ArgumentException("At least one mode is needed", nameof(availableModes));

            this.Viewport = viewport;
            this.Dimensions = new DimensionInputVM(defaultValues);
            this.AvailableModes = availableModes;
            this.modeNames = modeNames ?? new Dictionary<T, (string, string, string)>();
            this.mode = availableModes[0];
        }

        /// <summary>
        /// Called when the mouse moved: the fields follow the mouse again
        /// </summary>
        protected void MouseMove()
        {
            Dimensions.ClearInput();
        }

        /// <summary>
        /// Handles a key typed while the operation runs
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
                Mode = AvailableModes[(AvailableModes.IndexOf(mode) + 1) % AvailableModes.Count];
                args.Handled = true;
                return;
            }

            var item = Dimensions.Items[Dimensions.ActiveDimension];
            string text = item.Input ?? string.Empty;
            string typed = null;
            if (key >= Key.D0 && key <= Key.D9)
                typed = ((int)(key - Key.D0)).ToString(CultureInfo.InvariantCulture);
            else if (key >= Key.NumPad0 && key <= Key.NumPad9)
                typed = ((int)(key - Key.NumPad0)).ToString(CultureInfo.InvariantCulture);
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
