using ParameterStructure.Calculations;
using ParameterStructure.Parameter;
using SIMULTAN.UI;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Components.Calculations.CalculationElements
{
    /// <summary>
    /// The base class of all calculation elements
    /// </summary>
    public abstract class BaseCalculationElement : ViewModelBase
    {
        /// <summary>
        /// The calculation displayed in this element
        /// </summary>
        public Calculation Calculation { get; }

        /// <summary>
        /// A list of elements that are highlighted when this element is focused.
        /// <para>
        /// This list should only used by children of this class.
        /// </para>
        /// </summary>
        public List<BaseCalculationElement> HighlightElements { get; } = new List<BaseCalculationElement>();

        /// <summary>
        /// Subclasses fill HighlightElements after construction, so links between elements are not
        /// ready yet when the constructor runs.
        /// </summary>
        public BaseCalculationElement(Calculation calculation)
        {
            this.Calculation = calculation;
        }

        private bool isHighlighted;
        /// <summary>
        /// Flag if the element should be highlighted
        /// </summary>
        public bool IsHighlighted
        {
            get => isHighlighted;
            set
            {
                // The equality check stops the spread. Elements linked to each other, such as the
                // two brackets, would otherwise set each other back and forth without end.
                if (isHighlighted != value)
                {
                    isHighlighted = value;
                    this.NotifyPropertyChanged();

                    this.HighlightElements.ForEach(x => x.IsHighlighted = value);
                }
            }
        }

        /// <summary>
        /// Returns a preview element for this calculation element
        /// </summary>
        /// <returns></returns>
        public virtual object PreviewVM()
        { return null; }
    }
}
