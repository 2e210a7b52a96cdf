using System;

namespace SIMULTAN.Util.Traceable
{
    /// <summary>
    /// Signals a change to a saveable property
    /// </summary>
    /// <param name="sender">The event sender</param>
    /// <param name="timeStamp">The time of the change</param>
    /// <param name="propertyChange">The change</param>
    public delegate void SaveableChangeRecordedEventHandler(object sender, DateTime timeStamp, SaveablePropertyChange propertyChange);


    /// <summary>
    /// Interface to an object which is traceable, i.e. its changes can be conveyed to an observer
    /// </summary>
    public interface ITraceable
    {
        /// <summary>
        /// Event fired when a savable property changes
        /// </summary>
        /// <remarks>
        /// One the event has fired, there must exist a <see cref="SaveablePropertyChange"/> object indicating which element changed and the nature of the change.
        /// IF there IS NO change recorded for a change, the propertyChange argument can be null. The event must still be fired, the changed element can then be queried by pulling
        /// </remarks>
        event SaveableChangeRecordedEventHandler SaveableChangeRecorded;

        /// <summary>
        /// Gets the time of the last recorded change to a savable property on this object
        /// </summary>
        /// <remarks>
        /// This must get updated whenever <see cref="SaveableChangeRecorded"/> is called. It is used to determine whether an object has changed since the last save
        /// </remarks>
        DateTime LastChangeToSave { get; }
    }
}
