using System;
using System.Reflection;

namespace SIMULTAN.Util.EventHandling
{
    /// <summary>
    /// Base for event handlers that hold the subscriber only weakly, so that an event source does not keep its
    /// subscribers alive. Derived classes register their own handler method at the source and call <see cref="Method"/>
    /// on <see cref="Target"/> while the subscriber is alive.
    /// </summary>
    public abstract class WeakEventHandlerBase<T> where T : class
    {
        /// <summary>
        /// Weak reference to the object the original handler was created on (null for static handlers)
        /// </summary>
        protected WeakReference Target { get; }

        /// <summary>
        /// The method of the original handler
        /// </summary>
        protected MethodInfo Method { get; }

        /// <summary>
        /// Splits the handler into its target, which is only referenced weakly, and its method
        /// </summary>
        /// <param name="handler">The original event handler</param>
        protected WeakEventHandlerBase(T handler)
        {
            var del = handler as Delegate;
            if (del == null)
                throw new ArgumentException("The handler has to be a delegate", nameof(handler));

            this.Target = new WeakReference(del.Target);
            this.Method = del.Method;
        }
    }
}
