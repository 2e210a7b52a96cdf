using SIMULTAN.Util;
using System;

namespace ParameterStructure.Values
{
    /// <summary>
    /// Base class of all value fields (tables, functions, big tables). A value field holds data that
    /// parameters read through a <see cref="MultiValuePointer"/>. Value fields are managed by a
    /// <see cref="MultiValueFactory"/>, which assigns the <see cref="ID"/> when the field is added.
    /// </summary>
    public abstract class MultiValue : PropertyChangedBase
    {
        #region Properties

        /// <summary>
        /// The id of the field, unique within its <see cref="Factory"/>. 0 while the field is in no factory.
        /// </summary>
        public long ID
        {
            get { return this.id; }
            internal set { this.SetProperty(ref this.id, value); }
        }
        private long id;

        /// <summary>
        /// The global id of the project the field was created in (<see cref="Guid.Empty"/> when unknown)
        /// </summary>
        public Guid GlobalID { get; internal set; }

        /// <summary>
        /// The factory managing this field. Null while the field is in no factory.
        /// </summary>
        public MultiValueFactory Factory { get; internal set; }

        /// <summary>
        /// The kind of the field
        /// </summary>
        public abstract MultiValueType MVType { get; }

        /// <summary>
        /// The display name of the field
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }
        private string name;

        /// <summary>
        /// The unit of the X axis
        /// </summary>
        public string MVUnitX
        {
            get { return this.unitX; }
            set { this.SetProperty(ref this.unitX, value); }
        }
        private string unitX;

        /// <summary>
        /// The unit of the Y axis
        /// </summary>
        public string MVUnitY
        {
            get { return this.unitY; }
            set { this.SetProperty(ref this.unitY, value); }
        }
        private string unitY;

        /// <summary>
        /// The unit of the Z axis
        /// </summary>
        public string MVUnitZ
        {
            get { return this.unitZ; }
            set { this.SetProperty(ref this.unitZ, value); }
        }
        private string unitZ;

        #endregion

        #region Events

        /// <summary>
        /// Raised when the data of the field (values, axes, headers, graphs) changes, so that every value read
        /// through a pointer may have changed
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Raises the <see cref="ValueChanged"/> event
        /// </summary>
        protected void NotifyValueChanged()
        {
            this.ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Initializes the common properties of a field
        /// </summary>
        /// <param name="name">The name of the field</param>
        /// <param name="unitX">The unit of the X axis</param>
        /// <param name="unitY">The unit of the Y axis</param>
        /// <param name="unitZ">The unit of the Z axis</param>
        protected MultiValue(string name, string unitX, string unitY, string unitZ)
        {
            this.name = name;
            this.unitX = unitX;
            this.unitY = unitY;
            this.unitZ = unitZ;
        }

        /// <summary>
        /// Creates a pointer to the first entry of the field
        /// </summary>
        /// <returns>A new pointer into this field</returns>
        public abstract MultiValuePointer CreateNewPointer();

        /// <summary>
        /// Creates a pointer into this field at the address of the given pointer. The source pointer may point into
        /// another field; a source of another kind gives the same result as <see cref="CreateNewPointer()"/>.
        /// </summary>
        /// <param name="source">The pointer whose address is taken over</param>
        /// <returns>A new pointer into this field</returns>
        public abstract MultiValuePointer CreateNewPointer(MultiValuePointer source);

        /// <summary>
        /// Creates a deep copy of the field with the same name and data. The copy belongs to no factory and has no id.
        /// </summary>
        public abstract MultiValue Clone();

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Format("{0} [{1}] {2}", this.ID, this.MVType, this.Name);
        }
    }
}
