using ParameterStructure.SitePlanner;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace SitePlanner.GeoReferenceMap
{
    /// <summary>
    /// Editor tab of a geo-referenced map: shows the map image with its geo references (markers that tie image
    /// positions to WGS positions) and lets the user place and select markers. The map is saved when the tab
    /// is closed.
    /// </summary>
    public class GeoReferenceMapVM : BaseDockWidgetVM
    {
        /// <summary>
        /// Key of the property editor groups filled by this editor
        /// </summary>
        public const string GEOREFERENCE_KEY = "GeoReferenceMap";

        /// <summary>
        /// The image file of the map, null when the map has no image
        /// </summary>
        public FileInfo MapImage
        {
            get
            {
                var file = geoMap.MapImageRes?.ResourceFile;
                return file == null ? null : new FileInfo(file.CurrentFullPath);
            }
        }

        /// <summary>
        /// Markers can be placed and the image navigated when the map has an image
        /// </summary>
        public bool IsEditingEnabled => MapImage != null && MapImage.Exists;

        /// <summary>
        /// The geo references of the map
        /// </summary>
        public ObservableCollection<ImageGeoReferenceVM> GeoReferences { get; }

        /// <summary>
        /// The selected marker (while a marker is placed: the new marker)
        /// </summary>
        public ImageGeoReferenceVM SelectedGeoReference
        {
            get { return selectedGeoReference; }
            set
            {
                if (selectedGeoReference != value)
                {
                    if (selectedGeoReference != null)
                        selectedGeoReference.IsSelected = false;
                    selectedGeoReference = value;
                    if (selectedGeoReference != null)
                        selectedGeoReference.IsSelected = true;

                    NotifyPropertyChanged();
                    PropertyGroups = value == null ? null : new[] { new PropertyItemsGroup(Title, GEOREFERENCE_KEY,
                        new object[] { new GeoReferencePropertyVM(value.GeoReference) }) };
                }
            }
        }
        private ImageGeoReferenceVM selectedGeoReference;

        /// <summary>
        /// True while a new marker follows the mouse until it is placed (<see cref="CommitAddingGeoReference"/>)
        /// or dropped (<see cref="CancelAddingGeoReference"/>)
        /// </summary>
        public bool IsAddingGeoReference
        {
            get { return isAddingGeoReference; }
            private set { isAddingGeoReference = value; NotifyPropertyChanged(); }
        }
        private bool isAddingGeoReference = false;

        /// <summary>
        /// Raised when placing a new marker starts
        /// </summary>
        public event EventHandler OnAddingGeoReferenceStarted;

        /// <summary>
        /// Starts placing a new marker
        /// </summary>
        public ICommand AddGeoReferenceCommand { get; }

        /// <summary>
        /// Chooses the image of the map among the project's resources
        /// </summary>
        public ICommand SelectImageCommand { get; }

        private GeoMap geoMap;
        private SitePlannerManager manager;
        private ImageGeoReferenceVM previousSelection;

        /// <summary>
        /// Creates the editor of a map
        /// </summary>
        /// <param name="manager">The manager that loaded the map (saves it when the editor closes)</param>
        public GeoReferenceMapVM(IServicesProvider servicesProvider, GeoMap geoMap, SitePlannerManager manager)
            : base("GeoReferenceMapVM", servicesProvider)
        {
            this.geoMap = geoMap;
            this.manager = manager;
            this.Title = string.Format("{0} - {1}", SIMULTAN.Lang.SP_GEOMAP_FILE, geoMap.GeoMapFile.Name);

            GeoReferences = new ObservableCollection<ImageGeoReferenceVM>(geoMap.GeoReferences.Select(x => new ImageGeoReferenceVM(x)));
            geoMap.PropertyChanged += GeoMap_PropertyChanged;

            AddGeoReferenceCommand = new LCommand(x => StartAddingGeoReference(), x => IsEditingEnabled && !IsAddingGeoReference);
            SelectImageCommand = new LCommand(x => OnSelectImage());
        }

        /// <summary>
        /// Starts placing a new marker (at the top left corner until the mouse moves)
        /// </summary>
        private void StartAddingGeoReference()
        {
            previousSelection = SelectedGeoReference;
            SelectedGeoReference = new ImageGeoReferenceVM(new ImageGeoReference(new Point(0, 0), new Point3D(0, 0, 0)));
            GeoReferences.Add(SelectedGeoReference);
            IsAddingGeoReference = true;
            OnAddingGeoReferenceStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds the marker being placed to the map
        /// </summary>
        public void CommitAddingGeoReference()
        {
            if (!IsAddingGeoReference)
                return;

            IsAddingGeoReference = false;
            geoMap.GeoReferences.Add(SelectedGeoReference.GeoReference);
        }

        /// <summary>
        /// Drops the marker being placed
        /// </summary>
        public void CancelAddingGeoReference()
        {
            if (!IsAddingGeoReference)
                return;

            var dropped = SelectedGeoReference;
            IsAddingGeoReference = false;
            GeoReferences.Remove(dropped);
            SelectedGeoReference = previousSelection;
            dropped.Dispose();
        }

        private void OnSelectImage()
        {
            var file = ServiceProvider.GetService<IProjectService>()?.OpenFile(SIMULTAN.Lang.SP_GEOMAP_FILE, "Images (*.png;*.jpg;*.jpeg;*.bmp;*.tif;*.tiff)|*.png;*.jpg;*.jpeg;*.bmp;*.tif;*.tiff");
            if (file != null)
            {
                geoMap.MapImageRes = new ResourceReference(ServiceProvider.GetService<IAssetManagerService>().CurrentProjectGuid, file);
            }
        }

        private void GeoMap_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GeoMap.MapImageRes))
            {
                NotifyPropertyChanged(nameof(MapImage));
                NotifyPropertyChanged(nameof(IsEditingEnabled));
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                CancelAddingGeoReference();
                geoMap.PropertyChanged -= GeoMap_PropertyChanged;
                foreach (var vm in GeoReferences)
                    vm.Dispose();

                // Saves the map and marks it closed, so it can be opened again
                manager.CloseSitePlannerMap(geoMap);
            }
            base.Dispose(disposing);
        }
    }
}
