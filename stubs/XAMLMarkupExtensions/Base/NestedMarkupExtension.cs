// Stand-in for the outside library XAMLMarkupExtensions: a markup extension base that remembers its targets and writes
// a new value into them whenever it changes, written from the callers of this program.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace XAMLMarkupExtensions.Base
{
    /// <summary>
    /// Base of markup extensions whose value can change after it was provided (e.g. a localised text whose culture
    /// changes). <see cref="ProvideValue"/> returns <see cref="FormatOutput"/>'s value and remembers the target;
    /// <see cref="UpdateNewValue"/> (also run by <see cref="OnPropertyChanged"/>) writes the current value into all
    /// targets that are still alive.
    /// </summary>
    public abstract class NestedMarkupExtension : MarkupExtension
    {
        private class TargetEntry
        {
            public WeakReference Target;
            public object Property;
            public Type PropertyType;
        }

        private readonly List<TargetEntry> targets = new List<TargetEntry>();

        /// <summary>
        /// Returns the value for the target given by the service provider and remembers the target for later updates.
        /// Inside a template the target is a shared placeholder: the extension itself is returned then, so that WPF
        /// provides the value again for every instance of the template.
        /// </summary>
        /// <param name="serviceProvider">The service provider of the XAML parser</param>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget service = serviceProvider == null ? null : serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (service == null || service.TargetObject == null)
                return this;

            object targetObject = service.TargetObject;
            object targetProperty = service.TargetProperty;
            if (targetObject.GetType().FullName == "System.Windows.SharedDp")
                return this;

            Type propertyType = typeof(object);
            if (targetProperty is DependencyProperty dp)
                propertyType = dp.PropertyType;
            else if (targetProperty is PropertyInfo pi)
                propertyType = pi.PropertyType;

            TargetInfo info = new TargetInfo(targetObject, targetProperty, propertyType);

            // Setters are sealed once their style is in use, so they are not updated later
            if (!(targetObject is SetterBase))
            {
                lock (this.targets)
                {
                    this.targets.RemoveAll(x => !x.Target.IsAlive);
                    if (!this.targets.Exists(x => x.Target.Target == targetObject && x.Property == targetProperty))
                        this.targets.Add(new TargetEntry { Target = new WeakReference(targetObject), Property = targetProperty, PropertyType = propertyType });
                }
            }

            return this.FormatOutput(info, info);
        }

        /// <summary>
        /// Computes the value for a target.
        /// </summary>
        /// <param name="endPoint">The final target object and property</param>
        /// <param name="info">The direct target of this extension</param>
        /// <returns>The value to write into the target</returns>
        public abstract object FormatOutput(TargetInfo endPoint, TargetInfo info);

        /// <summary>
        /// Returns the targets that are still alive.
        /// </summary>
        private List<TargetInfo> GetTargetObjectsAndProperties()
        {
            List<TargetInfo> result = new List<TargetInfo>();
            lock (this.targets)
            {
                this.targets.RemoveAll(x => !x.Target.IsAlive);
                foreach (var entry in this.targets)
                {
                    object target = entry.Target.Target;
                    if (target != null)
                        result.Add(new TargetInfo(target, entry.Property, entry.PropertyType));
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the current value (computed by <see cref="FormatOutput"/>) into every target that is still alive.
        /// </summary>
        public void UpdateNewValue()
        {
            foreach (var info in this.GetTargetObjectsAndProperties())
            {
                SetPropertyValue(info);
            }
        }

        private void SetPropertyValue(TargetInfo info)
        {
            if (info.TargetObject is DependencyObject depObj && info.TargetProperty is DependencyProperty dp)
            {
                // Dependency objects may only be written on their own thread
                if (depObj.CheckAccess())
                    depObj.SetValue(dp, this.FormatOutput(info, info));
                else
                    depObj.Dispatcher.Invoke(new Action(() => depObj.SetValue(dp, this.FormatOutput(info, info))));
            }
            else if (info.TargetProperty is PropertyInfo pi && pi.CanWrite)
            {
                pi.SetValue(info.TargetObject, this.FormatOutput(info, info), null);
            }
        }

        /// <summary>
        /// Updates all targets with the new value after a property of the extension has changed.
        /// </summary>
        /// <param name="propertyName">Name of the changed property</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.UpdateNewValue();
        }
    }
}
