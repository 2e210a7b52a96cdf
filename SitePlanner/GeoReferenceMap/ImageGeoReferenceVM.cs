/*
 * Wraps one ImageGeoReference as a map marker for the widget. It exposes the marker's normalized
 * image position, a selection flag, and a label showing the reference point's X and Y with three
 * decimals. It listens to the model so that a ReferencePoint change also updates the label.
 * Dispose removes that listener.
 */
using ParameterStructure.SitePlanner;
using SIMULTAN.UI;
using SIMULTAN.Util;
using System.Windows;
using System.Windows.Media.Media3D;

namespace SitePlanner.GeoReferenceMap
{
    public class ImageGeoReferenceVM : ViewModelBase
    {
        #region properties
        public ImageGeoReference GeoReference { get; private set; }

        public Point ImagePosition
        {
            get => GeoReference.ImagePosition;
            // The setter writes to the model and raises the notification even when the value has
            // not changed.
            set
            {
                GeoReference.ImagePosition = value;
                NotifyPropertyChanged("ImagePosition");
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // A notification is only raised when the value actually changes.
                if (isSelected != value)
                {
                    this.isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public string GeoReferenceText
        {
            get
            {
                var format = "F3";
                return $"Marker: {GeoReference.ReferencePoint.X.ToDisplayString(format)} / {GeoReference.ReferencePoint.Y.ToDisplayString(format)}";
            }
        }
        #endregion

        public ImageGeoReferenceVM(ImageGeoReference geoReference)
        {
            this.GeoReference = geoReference;
            this.isSelected = false;
            this.GeoReference.PropertyChanged += GeoReference_PropertyChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check means the handler is detached only on the first dispose.
            if (!this.IsDisposed)
                this.GeoReference.PropertyChanged -= GeoReference_PropertyChanged;    
            base.Dispose(disposing);
        }

        private void GeoReference_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only ReferencePoint changes affect the label text. All other property names are
                // ignored.
                case "ReferencePoint":
                    NotifyPropertyChanged("GeoReferenceText");
                    break;
                default:
                    break;
            }
        }
    }
}
