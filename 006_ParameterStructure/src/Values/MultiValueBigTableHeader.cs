using System.ComponentModel;

namespace ParameterStructure.Values
{
    /// <summary>
    /// The name and unit of one row or column of a <see cref="MultiValueBigTable"/>
    /// </summary>
    public class MultiValueBigTableHeader : INotifyPropertyChanged
    {
        /// <summary>
        /// The name of the row or column
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
                }
            }
        }
        private string name;

        /// <summary>
        /// The unit of the values in the row or column
        /// </summary>
        public string Unit
        {
            get { return this.unit; }
            set
            {
                if (this.unit != value)
                {
                    this.unit = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Unit)));
                }
            }
        }
        private string unit;

        /// <summary>
        /// Raised when <see cref="Name"/> or <see cref="Unit"/> changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Creates a new header
        /// </summary>
        /// <param name="name">The name</param>
        /// <param name="unit">The unit</param>
        public MultiValueBigTableHeader(string name, string unit)
        {
            this.name = name;
            this.unit = unit;
        }

        /// <summary>
        /// Creates a copy of this header
        /// </summary>
        /// <returns>A new header with the same name and unit</returns>
        public MultiValueBigTableHeader Clone()
        {
            return new MultiValueBigTableHeader(this.name, this.unit);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.IsNullOrEmpty(this.unit) ? this.name : string.Format("{0} [{1}]", this.name, this.unit);
        }
    }
}
