/*
 * Creates and saves a new, empty geometry model, resets stored settings and window layout, and
 * passes a selection on to every open viewer instance. New builds the model data with a single
 * white layer named "0". It wraps that data in a GeometryModel with a fresh id and the default
 * wall permissions, then writes it through SimGeoIO. Any failure is shown through the message
 * service and also written to the console.
 */
using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Algorithms.Importing;
using GeometryViewer.IO;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Model.OffsetSurface;
using SIMULTAN;
using SIMULTAN.DataExchange;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeometryViewer.Service
{
    public partial class GeometryViewerService
    {
        /// <inheritdoc />
        public void New(System.IO.FileInfo file, IComponentGeometryExchange communicator)
        {
            var data = new GeometryModelData(communicator);
            data.Layers.Add(new Layer(data, @"0") { Color = new DerivedColor(System.Windows.Media.Colors.White) });

            var model = new GeometryModel(Guid.NewGuid(), SIMULTAN.Lang.GEO_NEW_MODEL_NAME, file, OperationPermission.DefaultWallModelPermissions, data);

            //store model
            try
            {
                // A false return and both caught exceptions only report the failure. New neither
                // returns the model nor adds it to the model store.
                if (!SimGeoIO.Save(model, file, SimGeoIO.WriteMode.NoSaveModel))
                {
                    //Failed to save model
                    this.ServiceProvider.GetService<IMessageService>().ShowMessage(SIMULTAN.Lang.GEO_SAVE_OPERATION_FAILED, SIMULTAN.Lang.GEO_SAVE_OPERATION_FAILED);
                }
            }
            catch (ModelInconsistentException mie)
            {
                // Inconsistent-model errors are caught before the general handler, so their
                // message is inserted into the text shown to the user.
                this.ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(Lang.GEO_SAVE_MODEL_INCONSISTENT, mie.Message), Lang.GEO_SAVE_MODEL_INCONSISTENT_TITLE);
                Console.WriteLine(mie.Message);
                Console.WriteLine(mie.StackTrace);
            }
            catch (Exception e)
            {
                this.ServiceProvider.GetService<IMessageService>().ShowMessage(Lang.GEO_SAVE_OPERATION_FAILED, Lang.GEO_SAVE_OPERATION_FAILED);
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <inheritdoc />
        public void ResetSettings(bool resetSettings, bool resetLayout)
        {
            if (resetLayout) DockLayoutIO.Delete(AppSettings.Instance.LayoutFile);
            if (resetSettings) UserSettingsIO.Delete(AppSettings.Instance);

            // The flags are OR-ed, so a reset requested earlier is not cleared by a later call
            // that passes false.
            AppSettings.Instance.ResetLayout |= resetLayout;
            AppSettings.Instance.ResetSettings |= resetSettings;
        }

        /// <inheritdoc />
        public void Select(IEnumerable<(int, ulong)> geometries)
        {
            // Each open instance receives the same sequence of (int, ulong) tuples.
            this.instances.ForEach(x => x.Value.Select(geometries));
        }


    }
}
