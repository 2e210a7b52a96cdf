/*
 * Builds ProjectData containers from a component factory, with an optional value factory and image
 * manager. ExtractDisplayablesFrom creates a new container, while SetDisplayablesFrom gathers the
 * same data and assigns it to an existing container. ExtractPublicDisplayablesFrom uses the
 * non-user-defined visibility and leaves the important parameter lists null.
 * ResetComponentsNetworksAndValues empties an existing container. The methods that gather
 * components also resolve each component's symbol image from the image manager, recursing through
 * contained components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ParameterStructure.Component;
using ParameterStructure.Algorithms.ComponentFactory;
using ParameterStructure.FlowNetworks;
using ParameterStructure.Parameter;
using ParameterStructure.Values;
using ParameterStructure.Symbols;

namespace SIMULTAN.Project.ProjectData
{
    public static class ProjectDataLoader
    {
        /// <summary>
        /// A project data object containing all displayable elements from ParameterStructure
        /// </summary>
        internal static ProjectData ExtractDisplayablesFrom(ComponentFactory _component_factory, bool _user_defined_visibility_ON,
            MultiValueFactory _value_factory, ImageRecordManager _image_manager)
        {
            // A missing factory still yields a container with six empty lists, never null lists,
            // so consumers can iterate without checks.
            if(_component_factory == null) { return new ProjectData(new List<Component>(), new List<FlowNetwork>(), new List<Parameter>(), 
                new List<List<Component>>(), new List<ImportantParamVis>(), new List<MultiValue>()); }

            List<Parameter> params_all = new List<Parameter>();
            List<List<Component>> params_all_parents = new List<List<Component>>();
            List<ImportantParamVis> params_all_vis = new List<ImportantParamVis>();
            // The out parameters replace the lists allocated just above, so those initial
            // allocations are never used.
            ComponentFactoryManagementParameters.GetImportantParameters(_component_factory, out params_all, out params_all_parents, out params_all_vis);

            // The visibility flag decides which components are returned; the same flag is used
            // when refreshing an existing container.
            List<Component> comps = _component_factory.ExtractVisibleComponents(_user_defined_visibility_ON);
            // Copies the network record into a new list, so adding or removing networks in the
            // factory later does not change this list; the network objects themselves are shared.
            List<FlowNetwork> nets = new List<FlowNetwork>(_component_factory.NetworkRecord);

            //Set image stuff
            if(_image_manager != null)
            SetComponentSymbols(comps, _image_manager);

            // The parameter, parent and visualization lists are copied so the container does not
            // hold the lists produced by GetImportantParameters.
            List<List<Component>> summ_parents = new List<List<Component>>(params_all_parents);
            List<Parameter> summ_params = new List<Parameter>(params_all);
            List<ImportantParamVis> summ_vis = new List<ImportantParamVis>(params_all_vis);
            List<MultiValue> summ_values = new List<MultiValue>();

            // Without a value factory the values list stays empty instead of null.
            if (_value_factory != null)
                summ_values = _value_factory.GetCurrentRecord(_component_factory);

            return new ProjectData(comps, nets, summ_params, summ_parents, summ_vis, summ_values);
        }

        /// <summary>
        /// This function refreshes the displayable elements from ParameterStructure into the internal containers of the given container object
        /// </summary>
        /// <param name="_container"></param>
        /// <param name="_component_factory"></param>
        /// <param name="_value_factory"></param>
        internal static void SetDisplayablesFrom(ProjectData _container, ComponentFactory _component_factory, bool _user_defined_visibility_ON,
            MultiValueFactory _value_factory, ImageRecordManager _image_manager)
        {

            // A null container makes the call a no-op; there is nothing to report back.
            if (_container == null) { return; }

            // Fresh empty lists are assigned rather than clearing the old ones, so any code still
            // holding the previous lists keeps their contents.
            if (_component_factory == null)
            {
                _container.ComponentList = new List<Component>();
                _container.NetworkList = new List<FlowNetwork>();
                _container.ImportantParameterList = new List<Parameter>();
                _container.ImportantParameterParentList = new List<List<Component>>();
                _container.ImportantParameterVisualizationList = new List<ImportantParamVis>();
                _container.ValuesList = new List<MultiValue>();
                return;
            }

            List<Parameter> params_all = new List<Parameter>();
            List<List<Component>> params_all_parents = new List<List<Component>>();
            List<ImportantParamVis> params_all_vis = new List<ImportantParamVis>();
            // The gathering steps match ExtractDisplayablesFrom, so both paths yield the same
            // content for the same inputs.
            ComponentFactoryManagementParameters.GetImportantParameters(_component_factory, out params_all, out params_all_parents, out params_all_vis);

            List<Component> comps = _component_factory.ExtractVisibleComponents(_user_defined_visibility_ON);
            List<FlowNetwork> nets = new List<FlowNetwork>(_component_factory.NetworkRecord);

            //Set image stuff
            if (_image_manager != null)
                SetComponentSymbols(comps, _image_manager);

            List<List<Component>> summ_parents = new List<List<Component>>(params_all_parents);
            List<Parameter> summ_params = new List<Parameter>(params_all);
            List<ImportantParamVis> summ_vis = new List<ImportantParamVis>(params_all_vis);
            List<MultiValue> summ_values = new List<MultiValue>();

            if (_value_factory != null)
                summ_values = _value_factory.GetCurrentRecord(_component_factory);

            // Each list is replaced as a whole object and not merged with the previous contents.
            _container.ComponentList = comps;
            _container.NetworkList = nets;
            _container.ImportantParameterList = summ_params;
            _container.ImportantParameterParentList = summ_parents;
            _container.ImportantParameterVisualizationList = summ_vis;
            _container.ValuesList = summ_values;
        }

        /// <summary>
        /// Extracts the displayable components, networks and values directly from the given factories.
        /// The important parameter lists of the created container are not set.
        /// </summary>
        /// <param name="_component_factory"></param>
        /// <param name="_value_factory"></param>
        /// <returns></returns>
        internal static ProjectData ExtractPublicDisplayablesFrom(ComponentFactory _component_factory, 
            MultiValueFactory _value_factory)
        {
            if (_component_factory == null)
            {
                return new ProjectData(new List<Component>(), new List<FlowNetwork>(), new List<Parameter>(),
                new List<List<Component>>(), new List<ImportantParamVis>(), new List<MultiValue>());
            }

            // Passing false always selects components by the non-user-defined visibility, whatever
            // the caller's setting.
            List<Component> comps = _component_factory.ExtractVisibleComponents(false);
            List<FlowNetwork> nets = new List<FlowNetwork>(_component_factory.NetworkRecord);
            List<MultiValue> values = new List<MultiValue>();

            if (_value_factory != null)
                values = _value_factory.GetCurrentRecord(_component_factory);

            // These stay null rather than empty, so code reading a container built here must check
            // the important parameter lists for null.
            List<Parameter> params_all = null;
            List<List<Component>> params_all_parents = null;
            List<ImportantParamVis> params_all_vis = null;

            return new ProjectData(comps, nets, params_all, params_all_parents, params_all_vis, values);
        }

        /// <summary>
        /// Clears all six lists, the important parameter lists included, by assigning new empty
        /// instances.
        /// </summary>
        internal static void ResetComponentsNetworksAndValues(ProjectData _container)
        {
            if (_container == null) { return; }
            _container.ComponentList = new List<Component>();
            _container.NetworkList = new List<FlowNetwork>();
            _container.ImportantParameterList = new List<Parameter>();
            _container.ImportantParameterParentList = new List<List<Component>>();
            _container.ImportantParameterVisualizationList = new List<ImportantParamVis>();
            _container.ValuesList = new List<MultiValue>();
        }

        /// <summary>
        /// Sets the symbol on a single component
        /// </summary>
        /// <param name="_comp"></param>
        /// <param name="_images"></param>
        private static void SetComponentSymbol(Component _comp, List<ImageRecord> _images)
        {
            // A null component is skipped silently.
            if (_comp == null)
                return;

            // A negative SymbolId means the component has no symbol, so any previous image is
            // removed.
            if (_comp.SymbolId < 0)
            {
                _comp.SymbolImage = null;
                return;
            }

            // Uses the first record whose ID matches; when no record matches, the image is cleared
            // rather than kept.
            var rec = _images.Find(x => x.ID == _comp.SymbolId);
            if(rec != null)
                _comp.SymbolImage = rec.Symbol;
            else
                _comp.SymbolImage = null;
        }

        /// <summary>
        /// Sets the image symbol on all components if available
        /// </summary>
        /// <param name="_comps"></param>
        /// <param name="_image_manager"></param>
        private static void SetComponentSymbols(List<Component> _comps, ImageRecordManager _image_manager)
        {
            if (_image_manager == null)
                return;

            // When exactly one display image is registered, nothing is assigned and existing
            // component symbols stay unchanged; this check repeats at every level of recursion.
            if (_image_manager.ImagesForDisplay.Count == 1)
                return;

            // A null or empty list ends the recursion at leaf components.
            if (_comps == null || _comps.Count < 1)
                return;

            foreach (var comp in _comps)
            {
                // Each component gets its own new copy of the display image list.
                SetComponentSymbol(comp, new List<ImageRecord>(_image_manager.ImagesForDisplay));
                // Recurses into the contained components, so nested components are handled
                // depth-first; for example, A containing B and C sets A, then B with its children,
                // then C with its children.
                SetComponentSymbols(comp.ContainedComponents.Values.ToList(), _image_manager);
            }
        }
    }
}
