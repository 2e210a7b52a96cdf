using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using ParameterStructure.Values;
using ParameterStructure.Component;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// A ValueField view model implementing the minimum required interface to be used in the Editor Widget.
    /// It disables any kind of editing operation.
    /// </summary>
    public class ReadonlyValueFieldVM : BaseValueFieldListVM
    {
        /// <summary>
        /// The subclass keeps its own copies of these two fields, so any reassignment has to update
        /// both levels.
        /// </summary>
        private MultiValue field;
        private IServicesProvider serviceProvider;

        /// <summary>
        /// The <see cref="MultiValue.Name"/> of the encapsulated field
        /// </summary>
        public string Name
        {
            get => field.Name;
            // Renaming goes straight to the wrapped field, so a rename made here changes the
            // stored value field itself.
            set => field.Name = value;
        }

        /// <summary>
        /// The <see cref="MultiValue.MVType"/> of the encapsulated field
        /// </summary>
        public MultiValueType Type
        {
            get => field.MVType;
        }

        /// <summary>
        /// The encapsulated <see cref="MultiValue"/> field
        /// </summary>
        public MultiValue Field
        {
            get => field;
        }

        /// <summary>
        /// Creates a new <see cref="ReadonlyValueFieldVM"/>
        /// </summary>
        /// <param name="field">The encapsulated <paramref name="field"/></param>
        /// <param name="serviceProvider">A <see cref="IServicesProvider"/> to access additional services</param>
        public ReadonlyValueFieldVM(MultiValue field, IServicesProvider serviceProvider)
        {
            this.field = field;
            this.serviceProvider = serviceProvider;
            // Starts unselected so a new item never shows up in a selection query until the user
            // picks it.
            this.IsSelected = false;
        }

        /// <summary>
        /// Adds this <see cref="ReadonlyValueFieldVM"/> to <paramref name="resultList"/> if it is selected
        /// </summary>
        /// <param name="resultList">The list to store the currently selected <see cref="ReadonlyValueFieldVM"/>s in</param>
        public override void GetSelectedItems(List<BaseValueFieldListVM> resultList)
        {
            if (IsSelected)
                resultList.Add(this);
        }
    }
}
