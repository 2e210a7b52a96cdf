using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace SIMULTAN.Util.Traceable
{
    /// <summary>
    /// Describes a property which has changed during a change
    /// </summary>
    [Obsolete("Needs a complete rework")]
    public class SaveablePropertyChange
    {
        /// <summary>
        /// Gets the property name
        /// </summary>
        public string PropertyName { get; }

        /// <summary>
        /// Gets the old value of the property
        /// </summary>
        public object PropertyValueOld { get; }

        /// <summary>
        /// Gets the new value of the property
        /// </summary>
        public object PropertyValueNew { get; }

        /// <summary>
        /// Gets the elements added to the property
        /// </summary>
        public IEnumerable<object> AddedToProperty { get; }

        /// <summary>
        /// Gets the elements removed from the property
        /// </summary>
        public IEnumerable<object> RemovedFromProperty { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="_caller">The caller</param>
        /// <param name="_name">The Name of the property</param>
        /// <param name="_value_old">The value before the change</param>
        /// <param name="_value_new">The value after the change</param>
        /// <param name="_caller_path">the path of the creating file</param>
        /// <param name="_line_nr">Line Number in the creating file</param>
        /// <param name="_caller_member">Member in the creating file</param>
        [Obsolete("Needs rework. You can send in NULL for _value_odl and _value_new")]
        public SaveablePropertyChange(Type _caller, string _name, object _value_old, object _value_new,
            [CallerFilePath] string _caller_path = "", [CallerLineNumber] int _line_nr = 0, [CallerMemberName] string _caller_member = "")
        {
            // Only the name and the old/new values are stored; the caller type and the caller
            // file, line and member arguments are not kept on this object. AddedToProperty and
            // RemovedFromProperty stay null for changes created this way.
            PropertyName = _name;
            // Values are stored as given, so either may be null.
            PropertyValueOld = _value_old;
            PropertyValueNew = _value_new;
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="_caller">The caller</param>
        /// <param name="_name">The Name of the property</param>
        /// <param name="_added">The elements which were added to the property</param>
        /// <param name="_removed">The elements which were removed from the property</param>
        /// <param name="_caller_path">the path of the creating file</param>
        /// <param name="_line_nr">Line Number in the creating file</param>
        /// <param name="_caller_member">Member in the creating file</param>
        [Obsolete("Needs rework. You can send in NULL for _added and _removed")]
        public SaveablePropertyChange(Type _caller, string _name, IEnumerable<object> _added, IEnumerable<object> _removed,
            [CallerFilePath] string _caller_path = "", [CallerLineNumber] int _line_nr = 0, [CallerMemberName] string _caller_member = "")
        {
            // For collection changes the old/new values stay null, so observers have to check
            // which pair of properties is set.
            PropertyName = _name;
            // The sequences are stored as given, without being enumerated, so a lazy query passed
            // in is evaluated only when an observer reads it, and each time it does.
            AddedToProperty = _added;
            RemovedFromProperty = _removed;
        }
    }
}
