/*
 * Pairs an elevation provider with the command used to select it. DisplayName is read from the
 * provider on every access, and the command is stored as given.
 */
using SIMULTAN.Util.ElevationProvider;
using System.Windows.Input;

namespace GeometryViewer.View.GeoReferences
{
    public class ElevationProviderVM
    {
        public IElevationProvider ElevationProvider { get; }
        public string DisplayName => this.ElevationProvider.GetDisplayName();

        public ICommand SelectCommand { get; }

        public ElevationProviderVM(IElevationProvider elevationProvider, ICommand command)
        {
            this.ElevationProvider = elevationProvider;
            this.SelectCommand = command;
        }

    }
}
