using SIMULTAN.Util;
using System.Collections.ObjectModel;

namespace ParameterStructure.SitePlanner.ValueMapping.Prefilters
{
    /// <summary>
    /// The settings of a <see cref="TimelinePrefilter"/>: the time steps and the current one
    /// </summary>
    public class TimelinePrefilterParameters : PropertyChangedBase
    {
        /// <summary>
        /// The names of the time steps
        /// </summary>
        public ObservableCollection<string> Headers
        {
            get { return this.headers; }
            internal set
            {
                this.headers = value;
                this.NotifyPropertyChanged(nameof(Headers));
            }
        }
        private ObservableCollection<string> headers = new ObservableCollection<string>();

        /// <summary>
        /// The index of the current time step in <see cref="Headers"/>
        /// </summary>
        public int Current
        {
            get { return this.current; }
            set { this.SetProperty(ref this.current, value); }
        }
        private int current = 0;
    }
}
