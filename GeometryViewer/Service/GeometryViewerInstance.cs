using GeometryViewer.IO;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Model.CommunicationTransfer;
using SIMULTAN.DataExchange;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace GeometryViewer.Service
{
    /// <summary>
    /// A GeometryViewer for elementmanager-interaction
    /// </summary>
    public class GeometryViewerInstance : ILoaderGeometryViewerInstance
    {
        /// <summary>
        /// Gets the Key of the resource
        /// </summary>
        public int ResourceKey { get; private set; }

        /// <summary>
        /// Gets the MainWindow
        /// </summary>
        public MainWindow Window { get; internal set; }

        /// <summary>
        /// Gets the used SelectionModel
        /// </summary>
        public GeometrySelectionModel SelectionModel { get; internal set; }

        /// <summary>
        /// Gets or sets the communication exchange object
        /// </summary>
        public IComponentGeometryExchange ComponentGeometryExchange { get; set; }

        /// <summary>
        /// Gets the used Model
        /// </summary>
        internal Dictionary<int, GeometryModel> GeometryModels => geometryModels;
        /// <summary>
        /// Maps the resource key to its model. AddModel keeps the first model registered under each
        /// key.
        /// </summary>
        private Dictionary<int, GeometryModel> geometryModels = new Dictionary<int, GeometryModel>();

        /// <summary>
        /// Creates a new instance of the GeometryViewerInstance class
        /// </summary>
        /// <param name="resourceKey">Key of the resource</param>
        /// <param name="componentGeometryExchange">The communication exchange object</param>
        public GeometryViewerInstance(int resourceKey, IComponentGeometryExchange componentGeometryExchange)
        {
            this.ResourceKey = resourceKey;
            this.ComponentGeometryExchange = componentGeometryExchange;
        }

        /// <summary>
        /// Closes the GeometryViewer
        /// </summary>
        /// <param name="e">Cancel event args (checks if window is still open)</param>
        public void Close(CancelEventArgs e)
        {
            // Closing can be vetoed by the window (for example by its own Closing handler). IsOpen
            // is checked again afterwards, and the caller's close is cancelled when the window
            // stayed open.
            if (this.Window.IsOpen)
            {
                this.Window.Close();
                if (this.Window.IsOpen)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Sets the focus to the GeometryViewer, and expands the window, if minimized
        /// </summary>
        public void Focus()
        {
            // Focus alone does not restore a minimized window, so the state is reset to Normal
            // first.
            if (this.Window.WindowState == WindowState.Minimized)
            {
                this.Window.WindowState = WindowState.Normal;
            }
            this.Window.BringIntoView();
            this.Window.Focus();
        }

        /// <summary>
        /// Returns the exchange object for loader communication
        /// </summary>
        public ILoaderGeometryExchange LoaderGeometryExchange => this.ComponentGeometryExchange;

        #region helper methods

        /// <summary>
        /// Adds a model
        /// </summary>
        /// <param name="resourceKey">Key of the resource</param>
        /// <param name="model">The geometry model</param>
        public void AddModel(int resourceKey, GeometryModel model)
        {
            // A second model registered under an existing key is ignored rather than replacing the
            // first.
            if (!this.geometryModels.ContainsKey(resourceKey))
                this.geometryModels.Add(resourceKey, model);
        }

        /// <summary>
        /// Removes the specified geometry model
        /// </summary>
        /// <param name="resourceKey">Key of the resource</param>
        public void RemoveModel(int resourceKey)
        {
            // Removing a key that is not present is a no-op.
            this.geometryModels.Remove(resourceKey);
        }

        /// <summary>
        /// Updates the selection of the GeometryViewer
        /// </summary>
        /// <param name="geometries">Selection to be made</param>
        public void Select(IEnumerable<(int, ulong)> geometries)
        {
            var baseGeometries = new List<BaseGeometry>();

            // Each tuple is (model resource key, geometry id). Entries whose model is not
            // registered, or whose id is not found in that model, are skipped silently.
            foreach (var g in geometries)
            {
                if (this.geometryModels.TryGetValue(g.Item1, out var model))
                {
                    var geom = model.Geometry.GeometryFromId(g.Item2);

                    if (geom != null)
                    {
                        // A polyline is selected through its edges rather than as a single object,
                        // so three segments add three edges.
                        if (geom is Polyline polyline)
                            baseGeometries.AddRange(polyline.Edges.Select((x) => x.Edge));
                        else
                            baseGeometries.Add(geom);
                    }
                }
            }

            // When nothing resolves, the current selection is left untouched instead of being
            // cleared.
            if (baseGeometries.Count > 0)
                this.SelectionModel.Select(baseGeometries, false);
        }

        #endregion
    }
}
