/*
 * Wraps a site planner building for the UI, exposing its geometry resource's file name as Name and
 * a selection flag, both with change notifications. The constructor subscribes to the resource
 * file's PropertyChanged so that a rename re-raises Name, and Dispose removes that subscription.
 */
using ParameterStructure.SitePlanner;
using SIMULTAN.UI;
using System.ComponentModel;

namespace SitePlanner
{
    public class SitePlannerBuildingVM : ViewModelBase
    {
        public SitePlannerBuilding Building { get; private set; }

        public string Name => Building.GeometryModelRes.ResourceFile.NameWithoutExtension;

        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // Only a real change notifies, so setting the same value again raises nothing.
                if (isSelected != value)
                {
                    this.isSelected = value;
                    NotifyPropertyChanged(nameof(this.IsSelected));
                }
            }
        }

        public SitePlannerBuildingVM(SitePlannerBuilding building)
        {
            this.Building = building;

            Building.GeometryModelRes.ResourceFile.PropertyChanged += ResourceFile_PropertyChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // Guarded by IsDisposed so the handler is detached only while the object is not
                // yet disposed.
                Building.GeometryModelRes.ResourceFile.PropertyChanged -= ResourceFile_PropertyChanged;
            }

            base.Dispose(disposing);
        }

        private void ResourceFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the resource file are ignored; only a change of the file
            // name affects Name.
            if (e.PropertyName == nameof(ParameterStructure.Assets.ResourceEntry.NameWithoutExtension))
            {
                NotifyPropertyChanged(nameof(Name));
            }
        }
    }
}
