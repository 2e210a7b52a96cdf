/*
 * Exposes an ImageGeoReference's reference point to the property editor as a latitude/longitude
 * point, using localized display and category keys. Setting the property writes through to the
 * model. Any change on the model raises a change for GeoReferencePosition again, so edits made
 * elsewhere appear in the editor.
 */
using ParameterStructure.SitePlanner;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.PropertyEditor;
using System.ComponentModel;
using System.Windows.Media.Media3D;

namespace SitePlanner.GeoReferenceMap
{
    public class GeoReferencePropertyVM : ViewModelBase
    {
        #region properties

        private ImageGeoReference geoReference;

        [DisplayName("CM_PROP_GEOREF_POSITION_NAME")]
        [Category("CM_PROP_GEOREF_CATEGORY_GENERAL")]
        [LogicalSortKey("A", "A")]
        [EditorTemplate("EditorTemplate_DTPoint3D_LatLong", ResourcePath ="pack://application:,,,/SitePlanner;Component/PropertyEditor/GeoReferenceEditorTemplates.xaml")]
        public Point3D GeoReferencePosition
        {
            get => this.geoReference.ReferencePoint;
            set
            {
                this.geoReference.ReferencePoint = value;
                NotifyPropertyChanged("GeoReferencePosition");
            }
        }
        #endregion

        public GeoReferencePropertyVM(ImageGeoReference geoReference)
        {
            this.geoReference = geoReference;
            this.geoReference.PropertyChanged += GeoReference_PropertyChanged;
        }

        /// <summary>
        /// Every property name triggers the notification, not only ReferencePoint.
        /// </summary>
        private void GeoReference_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("GeoReferencePosition");
        }
        
    }
}
