using SIMULTAN.Util;

namespace ParameterStructure.Values
{
    /// <summary>
    /// The name and unit of one row or column of a <see cref="MultiValueBigTable"/>
    /// </summary>
    public class MultiValueBigTableHeader : PropertyChangedBase
    {
        /// <summary>
        /// The name of the row or column
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }
        private string name;

        /// <summary>
        /// The unit of the values in the row or column
        /// </summary>
        public string Unit
        {
            get { return this.unit; }
            set { this.SetProperty(ref this.unit, value); }
        }
        private string unit;

        /// <summary>
        /// Creates a new header
        /// </summary>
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
