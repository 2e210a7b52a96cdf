using System.ComponentModel;
using System.Linq;
using System.Windows;
using SIMULTAN;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.PropertyEditor;
using ParameterStructure.Geometry;
using ParameterStructure.Parameters;

namespace ComponentBuilder.ViewNEW.Components.InstanceViewer
{
    /// <summary>
    /// View model for the general properties of a geometric relation (e.g. name, preview, etc.)
    /// </summary>
    public class GeometricRelationInstancePropertyVM : ViewModelBase
    {
        /// <summary>
        /// The geometric relation whose properties are shown
        /// </summary>
        private GeometricRelationship geometricRelation;

        /// <summary>
        /// Gets the guiObject's name.
        /// </summary>
        /// <value>
        /// The guiObject's name.
        /// </value>
        [DisplayName(nameof(Lang.CM_INSTANCEVIEWER_PROPS_NAME))]
        [LogicalSortKey("A", "A")]
        [Category(nameof(Lang.CM_INSTANCEVIEWER_PROP_CATEGORY_GENERAL))]
        public string Name => this.geometricRelation.Name;

        /// <summary>
        /// Creates a new instance of this VM from the geometric relation among whose instances the values are configured
        /// </summary>
        /// <param name="geometricRelation">The geometric relation</param>
        public GeometricRelationInstancePropertyVM(GeometricRelationship geometricRelation)
        {
            // The relation is kept by reference, so Name always reflects the relation's current
            // name.
            this.geometricRelation = geometricRelation;
        }
    }

}
