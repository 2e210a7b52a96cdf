/*
 * Exposes a timeline prefilter's header list and current position to the UI. Writes to Current go
 * straight to the prefilter's parameters, and their change notifications are re-raised under this
 * view model's property names.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using ParameterStructure.SitePlanner.ValueMapping.Prefilters;
using ParameterStructure.SitePlanner.ValueMapping;
using SIMULTAN;

namespace SitePlanner.ValueMapping.Prefilters
{
    public class TimelinePrefilterVM : ValuePrefilterVM
    {
        private TimelinePrefilter TimelinePrefilter => (TimelinePrefilter)ValuePreFilter;
        public ObservableCollection<string> Headers => TimelinePrefilter.DerivedParameters.Headers;

        public int Current
        {
            get => TimelinePrefilter.DerivedParameters.Current;
            // No notification is raised here; the view learns of the new value through the
            // DerivedParameters handler below.
            set => TimelinePrefilter.DerivedParameters.Current = value;
        }

        public TimelinePrefilterVM(TimelinePrefilter prefilter) : base(prefilter, Lang.SP_PREFILTERING_METHOD_TIMELINE)
        {
            // Subscribing to the parameters means Current and Headers notifications fire no matter
            // who changes the model values.
            TimelinePrefilter.DerivedParameters.PropertyChanged += DerivedParameters_PropertyChanged;
        }

        private void DerivedParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other property name on the parameters is ignored.
            if (e.PropertyName == nameof(TimelinePrefilterParameters.Current))
            {
                NotifyPropertyChanged(nameof(Current));
            }
            else if (e.PropertyName == nameof(TimelinePrefilterParameters.Headers))
            {
                NotifyPropertyChanged(nameof(Headers));
            }
        }
    }
}
