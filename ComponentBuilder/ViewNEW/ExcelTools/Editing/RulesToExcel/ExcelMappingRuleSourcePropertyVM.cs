using SIMULTAN.UI;
using SIMULTAN.Util;
using System.ComponentModel;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.RulesToExcel
{
    /// <summary>
    /// One exported property of a write rule (an entry of <see cref="ParameterStructure.EXCEL.ExcelMappingNode.Properties"/>).
    /// The property can be exchanged for another available property of the rule or removed
    /// </summary>
    public class ExcelMappingRuleSourcePropertyVM : ViewModelBase
    {
        private ExcelMappingRuleVM owner;

        private ExcelMappingSourceProperty selectedProperty;
        /// <summary>
        /// The exported property. Setting another property replaces the entry in the rule
        /// </summary>
        public ExcelMappingSourceProperty SelectedProperty
        {
            get => this.selectedProperty;
            set
            {
                if (value == null || value == this.selectedProperty)
                    return;
                var properties = this.owner.Rule.Properties;
                if (properties.ContainsKey(value.PropertyName))
                    return;

                // This VM stays in MappingProperties: the owner must not rebuild its list for the exchange
                this.owner.HandlePropertyCollectionChanges = false;
                try
                {
                    if (this.selectedProperty != null)
                        properties.Remove(this.selectedProperty.PropertyName);
                    properties.Add(value.PropertyName, value.PropertyType);
                }
                finally
                {
                    this.owner.HandlePropertyCollectionChanges = true;
                }

                this.selectedProperty = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The properties that can be exported by the rule
        /// </summary>
        public ICollectionView AvailableProperties => this.owner.AvailablePropertiesView;

        /// <summary>
        /// Removes the property from the rule
        /// </summary>
        public ICommand RemoveCommand { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="selectedProperty">The exported property</param>
        /// <param name="owner">The rule that exports the property</param>
        public ExcelMappingRuleSourcePropertyVM(ExcelMappingSourceProperty selectedProperty, ExcelMappingRuleVM owner)
        {
            this.selectedProperty = selectedProperty;
            this.owner = owner;
            this.RemoveCommand = new LCommand(x =>
            {
                if (this.selectedProperty != null)
                    this.owner.Rule.Properties.Remove(this.selectedProperty.PropertyName);
            });
        }
    }
}
