using SIMULTAN.Util;
using System;

namespace ParameterStructure.SitePlanner.ValueMapping
{
    /// <summary>
    /// A named value mapping of a site planner project: a table with the settings that turn its values into colours
    /// </summary>
    public class ValueMappingAssociation : PropertyChangedBase
    {
        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }
        private string name;

        /// <summary>
        /// The table and the mapping settings
        /// </summary>
        public ValueMappingParameters Parameters { get; }

        /// <summary>
        /// Creates a new association
        /// </summary>
        /// <param name="parameters">The table and the mapping settings</param>
        public ValueMappingAssociation(string name, ValueMappingParameters parameters)
        {
            this.name = name;
            this.Parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
        }
    }
}
