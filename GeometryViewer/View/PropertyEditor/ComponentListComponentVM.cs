using GeometryViewer.Model.Geometry;
using GeometryViewer.Util;
using GeometryViewer.View.PropertyEditor.Editors;
using ParameterStructure.Components;
using SimComponent = ParameterStructure.Component.Component;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.UndoRedo;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace GeometryViewer.View.PropertyEditor
{
    /// <summary>
    /// ViewModel for Components that uses <see cref="ComponentAssignmentPropertyDescriptor"/>
    /// </summary>
    public class ComponentListComponentVM
    {
        /// <summary>
        /// The parent view model
        /// </summary>
        public MainWindowVM ParentVM { get; set; }

        /// <summary>
        /// The component presented by this view model
        /// </summary>
        public SimComponent Component { get; set; }
        /// <summary>
        /// A custom name overriding <see cref="SimObjectNew.Name"/>
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The geometry that the component is assigned to
        /// </summary>
        public BaseGeometry Geometry { get; set; }

        /// <summary>
        /// The component unassign (disassociate) command
        /// </summary>
        public ICommand DisAssociateComponentCommand { get; private set; }
        /// <summary>
        /// The command to jump to this component
        /// </summary>
        public ICommand JumpToComponentCommand { get; private set; }

        /// <summary>
        /// Creates a new instance of this class        
        /// </summary>
        /// <param name="component">The component presented by this view model</param>
        /// <param name="geometry">The geometry that the component is assigned to</param>
        /// <param name="parentVM">The parent view model</param>
        public ComponentListComponentVM(SimComponent component, BaseGeometry geometry, MainWindowVM parentVM)
        {
            // Name starts as a copy of the component name and does not follow later renames of the
            // component.
            this.Name = component.Name;
            this.Component = component;
            this.Geometry = geometry;
            this.ParentVM = parentVM;

            this.DisAssociateComponentCommand = new LCommand(
                x =>
                {
                    OnDisAsocComponent();
                });
            this.JumpToComponentCommand = new LCommand(
                x =>
                {
                    this.OnJumpToComponentCommand();
                });
        }

        private void OnJumpToComponentCommand()
        {
            // If no IJumpToService is registered, the command does nothing.
            this.ParentVM.ServiceProvider.GetService<IJumpToService>()?.JumpTo(this.Component);
        }

        /// <summary>
        /// Disassociates the component
        /// </summary>
        public void OnDisAsocComponent()
        {
            var geoRefList = new List<BaseGeometry>();
            geoRefList.Add(this.Geometry);

            System.Collections.Generic.Dictionary<BaseGeometry, System.Collections.Generic.List<SimComponent>> associated =
                new System.Collections.Generic.Dictionary<BaseGeometry, System.Collections.Generic.List<SimComponent>>();

            // The unassign covers every selected geometry, not just this.Geometry; geoRefList is
            // built but never passed on.
            foreach (BaseGeometry geometry in this.ParentVM.SelectionModel.SelectedGeometry.Where(x => x != null).Select(x => x).ToList())
                associated.Add(geometry, this.ParentVM.ComponentManager.GetComponents(geometry).Where(c => c == this.Component &&
                (c.InstanceType == ParameterStructure.Instances.SimInstanceType.GEOMETRY_SINGLE || c.InstanceType == ParameterStructure.Instances.SimInstanceType.FORM_INSTANCE)).ToList());

            // A geometry whose filtered list is empty is still passed on as a key with no
            // components.
            ComponentUnassignUndoItem cmd = new ComponentUnassignUndoItem(associated, this.ParentVM.ComponentManager);

            // Registering the undo item performs the unassignment and makes it undoable.
            this.ParentVM.UndoManager.Register(cmd);
        }
    }

}
