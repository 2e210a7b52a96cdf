/*
 * Holds one parameter's name, unit, category, propagation, limits, current value, optional
 * multi-value field and text, and raises PropertyChanged from each public setter so bound views
 * can refresh. IsWithinLimits is recomputed only when ValueCurrent is set, using the ValueMin and
 * ValueMax held at that moment. DEFAULT and RevertToDefault apply the same set of values.
 */
using ParameterStructure.Component;
using ParameterStructure.Values;
using SimMultiValue = ParameterStructure.Values.MultiValue;
using System;
using System.ComponentModel;

namespace ParameterStructure.Parameters
{
    [Obsolete("May be removed when reworking the loader")]
    public class ParameterDummy : INotifyPropertyChanged
    {
        /// <summary>
        /// The initializer runs the setters in order, so ValueMin and ValueMax are set before
        /// ValueCurrent, and 0 checked against 0..100 leaves IsWithinLimits true.
        /// </summary>
        public static readonly ParameterDummy DEFAULT = new ParameterDummy()
        {
            Name = string.Empty,
            Unit = string.Empty,
            Category = Category.NoNe,
            Propagation = InfoFlow.MIXED,
            ValueMin = 0,
            ValueMax = 100,
            ValueCurrent = 0,
            ValueField = null,
            TextValue = string.Empty
        };


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A null property name is ignored and raises no event.
        /// </summary>
        protected void RegisterPropertyChanged(string _propName)
        {
            if (_propName == null) return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_propName));
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; RegisterPropertyChanged("Name"); }
        }

        private string unit;
        public string Unit
        {
            get { return unit; }
            set { unit = value; RegisterPropertyChanged("Unit"); }
        }

        private Category cat;
        public Category Category
        {
            get { return cat; }
            set { cat = value; RegisterPropertyChanged("Category"); }
        }

        InfoFlow propagation;
        public InfoFlow Propagation 
        {
            get { return propagation; }
            set { propagation = value; RegisterPropertyChanged("Propagation"); }
        }

        private double value_min;
        public double ValueMin
        {
            get { return value_min; }
            set { value_min = value; RegisterPropertyChanged("ValueMin"); }
        }

        private double value_max;
        public double ValueMax
        {
            get { return value_max; }
            set { value_max = value; RegisterPropertyChanged("ValueMax"); }
        }

        private double value_current;
        public double ValueCurrent
        {
            get { return value_current; }
            set
            {
                value_current = value;
                // Both bounds are inclusive: with limits 0 and 100, 100 gives true and 100.5 gives
                // false. A NaN value gives false because every comparison with NaN is false.
                if (this.ValueMin <= value_current && value_current <= this.ValueMax)
                {
                    this.IsWithinLimits = true;
                }
                else
                {
                    this.IsWithinLimits = false;
                }
                // Both notifications are raised on every set, even when the value or the limit
                // result is unchanged.
                RegisterPropertyChanged("IsWithinLimits");
                RegisterPropertyChanged("ValueCurrent");
            }
        }

        /// <summary>
        /// Changing ValueMin or ValueMax later leaves this stale until ValueCurrent is set again.
        /// </summary>
        public bool IsWithinLimits { get; private set; }

        private SimMultiValue value_field;
        public SimMultiValue ValueField
        {
            get { return value_field; }
            set { value_field = value; RegisterPropertyChanged("ValueField"); }
        }

        private string text_value;
        public string TextValue
        {
            get { return text_value; }
            set
            {
                text_value = value;
                RegisterPropertyChanged("TextValue");
            }
        }

        /// <summary>
        /// ValueMin and ValueMax are reset before ValueCurrent so the limit check runs against
        /// 0..100 rather than the old limits.
        /// </summary>
        public void RevertToDefault()
        {
            this.Name = string.Empty;
            this.Unit = string.Empty;
            this.Category = Category.NoNe;
            this.Propagation = InfoFlow.MIXED;
            this.ValueMin = 0;
            this.ValueMax = 100;
            this.ValueCurrent = 0;
            this.ValueField = null;
            this.TextValue = string.Empty;
        }
    }
}
