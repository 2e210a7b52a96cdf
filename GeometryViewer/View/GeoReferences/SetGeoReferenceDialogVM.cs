using GeometryViewer.Algorithms.Geometric;
using SIMULTAN;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.ElevationProvider;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace GeometryViewer.View.GeoReferences
{
    /// <summary>
    /// Viewmodel for a dialog for setting the georeference
    /// </summary>
    public class SetGeoReferenceDialogVM : INotifyPropertyChanged
    {
        private double longitude;
        /// <summary>
        /// Gets or sets the longitude
        /// </summary>
        public double Longitude
        {
            get { return longitude; }
            set { this.longitude = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Longitude")); }
        }
        private double latitude;
        /// <summary>
        /// Gets or sets the latitude
        /// </summary>
        public double Latitude
        {
            get { return latitude; }
            set { this.latitude = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Latitude")); }
        }
        private double height;
        /// <summary>
        /// Gets or sets the height
        /// </summary>
        public double Height
        {
            get { return height; }
            set { this.height = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Height")); }
        }

        private GeoReferenceAlgorithms.UTMCoord utm;
        /// <summary>
        /// Gets or sets the utm coordinates
        /// </summary>
        public GeoReferenceAlgorithms.UTMCoord UTM
        {
            get { return utm; }
            set
            {
                // Stores the UTM value, then writes the WGS84 result through the Longitude and
                // Latitude setters so each raises its own notification. Setting Longitude or
                // Latitude later does not update this UTM value.
                this.utm = value;
                var temp = GeoReferenceAlgorithms.ConvertUTMToWGS84(utm);
                Longitude = temp.X;
                Latitude = temp.Y;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UTM"));
            }
        }
        private bool isWGSFormatEnabled;
        /// <summary>
        /// Gets and sets wheather the WGS or UTM Format should be displayed
        /// </summary>
        public bool IsWGSFormatEnabled
        {
            get { return isWGSFormatEnabled; }
            set { this.isWGSFormatEnabled = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsWGSFormatEnabled")); }
        }
        private bool isUTMFormatEnabled;
        /// <summary>
        /// Gets and sets wheather the WGS or UTM Format should be displayed
        /// </summary>
        public bool IsUTMFormatEnabled
        {
            get { return isUTMFormatEnabled; }
            set { this.isUTMFormatEnabled = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsUTMFormatEnabled")); }
        }
        /// <summary>
        /// The main dialog which sets the parent of the message dialog
        /// </summary>
        public SetGeoReferenceDialog MainDialog { get; set; }

        private List<ElevationProviderVM> elevationProviders;
        /// <summary>
        /// Gets or sets the API which can provide elevation
        /// </summary>
        public List<ElevationProviderVM> ElevationProviders
        {
            get { return elevationProviders; }
            set { elevationProviders = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ElevationProviders")); }
        }

        /// <summary>
        /// Creates a new SetGeoReferenceDialog with (0,0,0) as Longitude, Latitude, Height
        /// </summary>
        /// <param name="servicesProvider">Contains services for elevation provider</param>
        public SetGeoReferenceDialogVM(IServicesProvider servicesProvider) : this(0, 0, 0, servicesProvider) { }

        private IServicesProvider servicesProvider;

        /// <summary>
        /// Creates a new ViewModel for a dialog for setting the georeference
        /// </summary>
        /// <param name="longitude">The longitude</param>
        /// <param name="latitude">The latitude</param>
        /// <param name="height">The height</param>
        /// <param name="servicesProvider">Contains services for elevation provider</param>
        /// <exception cref="System.ArgumentNullException">Throws when passed servicesProvider is null</exception>
        public SetGeoReferenceDialogVM(double longitude, double latitude, double height, IServicesProvider servicesProvider)
        {
            // Backing fields are written directly, so construction raises no PropertyChanged
            // events.
            this.longitude = longitude;
            this.height = height;
            this.latitude = latitude;

            this.servicesProvider = servicesProvider;
            // Throws before the command and the provider list are built, so a null provider never
            // reaches them.
            if(servicesProvider == null)
            {
                throw new ArgumentNullException();
            }

            // The dialog starts in WGS mode with UTM input switched off.
            IsWGSFormatEnabled = true;
            IsUTMFormatEnabled = false;
            // The command parameter must be an IElevationProvider. Only ElevationNotFoundException
            // is caught below, and any other exception propagates.
            getAPIHeightCommand = new LCommand(x =>
            {
                try
                {
                    IElevationProvider elevationProvider = (IElevationProvider)x;
                    // The zoom level is taken for a grid cell size of 1.0 as the provider
                    // interprets it.
                    int lod = elevationProvider.GetZoomLevelForGridCellSize(1.0d);

                    // Both bounds are inclusive. Out-of-range input shows an error and leaves
                    // Height unchanged.
                    if (Latitude < -90 || Latitude > 90)
                    {
                        servicesProvider.GetService<IMessageService>().ShowMessage(Lang.GEO_GEOREF_LATITUDE_ERROR, Lang.CM_ERROR, MessageType.Error, MainDialog);
                        return;
                    }

                    if (Longitude < -180 || Longitude > 180)
                    {
                        servicesProvider.GetService<IMessageService>().ShowMessage(Lang.GEO_GEOREF_LONGITUDE_ERROR, Lang.CM_ERROR, MessageType.Error, MainDialog);
                        return;
                    }

                    // Goes through the Height setter so the bound field updates.
                    Height = elevationProvider.GetElevationAtPoint(Longitude, Latitude, lod);
                }
                catch (ElevationNotFoundException ex)
                {
                    // The provider's message is appended on its own line after the localized text.
                    servicesProvider.GetService<IMessageService>().
                        ShowMessage(Lang.GEO_GEOREF_ELEVATION_API_ERROR + "\n" + ex.Message, Lang.CM_ERROR, MessageType.Error, MainDialog);
                }
            });

            // Must run after getAPIHeightCommand is assigned: every provider entry shares that
            // single command instance.
            ElevationProviders = servicesProvider.GetService<IElevationProviderService>().ElevationProviders.
                Select(x => new ElevationProviderVM(x, getAPIHeightCommand)).ToList();
        }

        /// <summary>
        /// Command which queries the height at the current position from an elevation provider
        /// </summary>
        private ICommand getAPIHeightCommand;

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
