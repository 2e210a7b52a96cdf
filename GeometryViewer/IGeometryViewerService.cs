/*
 * Contract for a geometry model store that opens, tracks, creates and closes viewer instances for
 * resource files, optionally with their linked files, and also resets settings or layout and
 * selects geometries given as (int, ulong) pairs.
 */
using GeometryViewer.IO;
using GeometryViewer.Service;
using ParameterStructure.Assets;
using SIMULTAN.DataExchange;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace GeometryViewer
{
    public enum OpenMode { Primary, PrimaryAndLinked }

    public interface IGeometryViewerService : IGeometryModelStore
    {
        GeometryViewerInstance Open(ResourceFileEntry resource, OpenMode mode, IComponentGeometryExchange communicator);
        bool IsOpen(ResourceFileEntry resource, OpenMode mode);

        bool CloseAll(CancelEventArgs e);

        void New(FileInfo file, IComponentGeometryExchange communicator);

        void ResetSettings(bool resetSettings, bool resetLayout);

        void Select(IEnumerable<(int, ulong)> geometries);
    }

}
