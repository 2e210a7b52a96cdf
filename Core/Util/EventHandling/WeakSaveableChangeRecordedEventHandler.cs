using SIMULTAN.Util.Traceable;
using System;
using System.Linq;

namespace SIMULTAN.Util.EventHandling
{
    /// <summary>
    /// Generic weak event handler for saveable change recorded
    /// </summary>
    public sealed class WeakSaveableChangeRecordedEventHandler : WeakEventHandlerBase<SaveableChangeRecordedEventHandler>
    {
        /// <summary>
        /// Target and Method come from the base class. Only this wrapper holds the original
        /// delegate's parts.
        /// </summary>
        private WeakSaveableChangeRecordedEventHandler(SaveableChangeRecordedEventHandler handler) : base(handler) { }

        private void Handler(object sender, DateTime timeStamp, SaveablePropertyChange propertyChange)
        {
            // Read the weak target once into a local so it cannot be collected between the null
            // check and the invocation.
            object target = Target.Target;
            if (target != null)
            {
                // The call is dispatched through reflection, so the invoked method must accept
                // exactly these three arguments.
                Method.Invoke(target, new object[] { sender, timeStamp, propertyChange });
            }
            else
            {
                ((ITraceable)sender).SaveableChangeRecorded -= Handler;
            }
        }

        /// <summary>
        /// Adds a handler to the source with weak references
        /// </summary>
        /// <param name="source">The source of the event</param>
        /// <param name="handler">The event handler</param>
        /// <returns>The weak handler</returns>
        public static WeakSaveableChangeRecordedEventHandler AddHandler(ITraceable source, SaveableChangeRecordedEventHandler handler)
        {
            WeakSaveableChangeRecordedEventHandler weakHandler = new WeakSaveableChangeRecordedEventHandler(handler);
            // The source holds a strong reference to this wrapper only. The wrapper reaches the
            // real subscriber through Target.
            source.SaveableChangeRecorded += weakHandler.Handler;
            return weakHandler;
        }

        /// <summary>
        /// Removes a handler from the source
        /// </summary>
        /// <param name="source">The source of the event</param>
        /// <param name="handler">The event handler</param>
        public static void RemoveHandler(ITraceable source, WeakSaveableChangeRecordedEventHandler handler)
        {
            // Unsubscribing needs the same wrapper instance that AddHandler returned, because a
            // new one would not match the registered delegate.
            source.SaveableChangeRecorded -= handler.Handler;
        }
    }
}
