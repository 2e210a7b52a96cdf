using ParameterStructure.EXCEL;
using SIMULTAN.Util;
using System;

namespace ParameterStructure.Component
{
    /// <summary>
    /// Base class of the named objects of the component model: a name, a description and an id, with change
    /// notification.
    /// </summary>
    public abstract class SimObject : PropertyChangedBase
    {
        private string name = string.Empty;
        /// <summary>
        /// The name of the object
        /// </summary>
        [ExcelMappingProperty("CM_PROP_COMPONENT_NAME")]
        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }

        private string description = string.Empty;
        /// <summary>
        /// A free text describing the object
        /// </summary>
        [ExcelMappingProperty("CM_PROP_COMPONENT_DESCRIPTION")]
        public string Description
        {
            get { return this.description; }
            set { this.SetProperty(ref this.description, value); }
        }

        private SimObjectId id = SimObjectId.Empty;
        /// <summary>
        /// The id of the object. Changes raise PropertyChanged for "ID" and for "Id".
        /// </summary>
        public SimObjectId ID
        {
            get { return this.id; }
            internal set
            {
                if (this.SetProperty(ref this.id, value))
                    this.NotifyPropertyChanged("Id");
            }
        }
    }
}
