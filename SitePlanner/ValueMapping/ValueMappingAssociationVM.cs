using ParameterStructure.SitePlanner.ValueMapping;
using SIMULTAN.UI;

namespace SitePlanner.ValueMapping
{
    /// <summary>
    /// ViewModel for <see cref="ValueMappingAssociation"/>
    /// </summary>
    public class ValueMappingAssociationVM : ViewModelBase
    {
        /// <summary>
        /// Associated <see cref="ParameterStructure.SitePlanner.ValueMapping.ValueMappingAssociation"/>
        /// </summary>
        public ParameterStructure.SitePlanner.ValueMapping.ValueMappingAssociation ValueMappingAssociation { get; private set; }
        /// <summary>
        /// Name of value mapping association
        /// </summary>
        public string Name
        {
            // Reads and writes go straight to the wrapped association, so this view model holds no
            // copy of the name.
            get { return ValueMappingAssociation.Name; }
            set { ValueMappingAssociation.Name = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// The chosen Parameter Target
        /// </summary>
        public ComponentIndexUsage ComponentIndexUsage
        {
            // Passes through to the association's Parameters object, which must be non-null.
            get { return ValueMappingAssociation.Parameters.ComponentIndexUsage; }
            set { ValueMappingAssociation.Parameters.ComponentIndexUsage = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Constructor for <see cref="ValueMappingAssociationVM"/>
        /// </summary>
        /// <param name="association">associated <see cref="ParameterStructure.SitePlanner.ValueMapping.ValueMappingAssociation"/></param>
        public ValueMappingAssociationVM(ValueMappingAssociation association)
        {
            // The association is set only here and cannot be replaced later, so all properties
            // always refer to the same instance.
            this.ValueMappingAssociation = association;

        }
    }
}
