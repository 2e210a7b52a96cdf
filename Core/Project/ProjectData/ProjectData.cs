using SIMULTAN.Project;
using ParameterStructure.Algorithms.ComponentFactory;
using ParameterStructure.Component;
using ParameterStructure.FlowNetworks;
using ParameterStructure.Project;
using ParameterStructure.Symbols;
using ParameterStructure.Users;
using ParameterStructure.Parameter;
using ParameterStructure.Values;
using System.Collections.Generic;

namespace SIMULTAN.Project.ProjectData {
	/// <summary>
	/// Handler for all loaded data from a project file
	/// </summary>
	public class ProjectData{

		/// <summary>
		/// Returns the metadata information of the project
		/// </summary>
		public HierarchicProjectMetaData ProjectInfo { get; set; }

		/// <summary>
		/// Gets the saved list of users
		/// </summary>
		public List<User> UserList { get; set; }

		/// <summary>
		/// Gets the list of saved values for parameters
		/// </summary>
		public List<MultiValue> ValuesList { get; set; }

		/// <summary>
		/// Gets the list of saved components in the project
		/// </summary>
		public List<Component> ComponentList { get; set; }

		/// <summary>
		/// Gets the list of saved networks in the project
		/// </summary>
		public List<FlowNetwork> NetworkList { get; set; }

		/// <summary>
		/// Gets the list of saved parameters in the project
		/// </summary>
		public List<Parameter> ImportantParameterList { get; set; }

		/// <summary>
		/// Gets the parent components of each parameter in <see cref="ImportantParameterList"/>
		/// </summary>
		public List<List<Component>> ImportantParameterParentList { get; set; }

		/// <summary>
		/// Gets the display settings of each parameter in <see cref="ImportantParameterList"/>
		/// </summary>
		public List<ImportantParamVis> ImportantParameterVisualizationList { get; set; }

		/// <summary>
		/// Gets the list of saved symbols in the project
		/// </summary>
		public List<ImageRecord> SymbolList { get; set; }

		/// <summary>
		/// This is false after both constructors.
		/// </summary>
		public bool ApplyUserDefinedVisibilityToComponents { get; set; }

		/// <summary>
		/// Returns a new user data container to be populated with project data
		/// </summary>
		/// <param name="_components"></param>
		/// <param name="_networks"></param>
		/// <param name="_important_parameters"></param>
		/// <param name="_values"></param>
		public ProjectData(List<Component> _components, List<FlowNetwork> _networks, List<Parameter> _important_parameters,
			List<List<Component>> _important_parameter_parents, List<ImportantParamVis> _important_parameter_vis, List<MultiValue> _values) {
			ComponentList = _components;
			NetworkList = _networks;
			ImportantParameterList = _important_parameters;
			ImportantParameterParentList = _important_parameter_parents;
			ImportantParameterVisualizationList = _important_parameter_vis;
			ValuesList = _values;
			ApplyUserDefinedVisibilityToComponents = false;
		}

		/// <summary>
		/// Returns a new user data container to be populated with project data
		/// </summary>
		public ProjectData() {
			// Every list stays null until it is assigned. Consumers must check for null before
			// using them.
			ApplyUserDefinedVisibilityToComponents = false;
		}
	}

}
