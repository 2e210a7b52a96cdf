using ComponentBuilder.ViewNEW.Components.Parameters;
using SIMULTAN.UI;
using System.Windows.Media;

namespace ComponentBuilder.ViewNEW.Components.Mappings
{
    /// <summary>
    /// A line of the <see cref="EditMappingWindow"/>: one parameter pair of a calculator mapping, drawn between the
    /// parameter in the data component tree and the parameter in the calculator component tree
    /// </summary>
    public class MappingLineVM : ViewModelBase
    {
        /// <summary>
        /// The direction of the pair: <see cref="MappingLineDirection.DataToCalculator"/> for an input pair,
        /// <see cref="MappingLineDirection.CalculatorToData"/> for an output pair
        /// </summary>
        public MappingLineDirection Direction { get; }

        private ComponentListParameterVM dataParameter;
        /// <summary>
        /// The parameter of the data component (null while the line is drawn towards it)
        /// </summary>
        public ComponentListParameterVM DataParameter
        {
            get => dataParameter;
            set { if (dataParameter != value) { dataParameter = value; NotifyPropertyChanged(); } }
        }

        private ComponentListParameterVM calculatorParameter;
        /// <summary>
        /// The parameter of the calculator component (null while the line is drawn towards it)
        /// </summary>
        public ComponentListParameterVM CalculatorParameter
        {
            get => calculatorParameter;
            set { if (calculatorParameter != value) { calculatorParameter = value; NotifyPropertyChanged(); } }
        }

        private bool isHighlighted;
        /// <summary>
        /// True when the line is highlighted (one of its parameters is hovered)
        /// </summary>
        public bool IsHighlighted
        {
            get => isHighlighted;
            set { if (isHighlighted != value) { isHighlighted = value; NotifyPropertyChanged(); } }
        }

        private bool highlightData;
        /// <summary>
        /// True when the data end of the line is highlighted
        /// </summary>
        public bool HighlightData
        {
            get => highlightData;
            set { if (highlightData != value) { highlightData = value; NotifyPropertyChanged(); } }
        }

        private bool highlightCalculator;
        /// <summary>
        /// True when the calculator end of the line is highlighted
        /// </summary>
        public bool HighlightCalculator
        {
            get => highlightCalculator;
            set { if (highlightCalculator != value) { highlightCalculator = value; NotifyPropertyChanged(); } }
        }

        private bool isSelected;
        /// <summary>
        /// True when the line is selected (it is removed by the remove command)
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set { if (isSelected != value) { isSelected = value; NotifyPropertyChanged(); } }
        }

        private Geometry geometry;
        /// <summary>
        /// The drawn curve, in coordinates of the lines control of the window
        /// </summary>
        public Geometry Geometry
        {
            get => geometry;
            set { geometry = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Creates a new line
        /// </summary>
        /// <param name="direction">The direction of the pair</param>
        /// <param name="dataParameter">The data parameter (may be null while drawing)</param>
        /// <param name="calculatorParameter">The calculator parameter (may be null while drawing)</param>
        public MappingLineVM(MappingLineDirection direction, ComponentListParameterVM dataParameter, ComponentListParameterVM calculatorParameter)
        {
            this.Direction = direction;
            this.dataParameter = dataParameter;
            this.calculatorParameter = calculatorParameter;
        }
    }
}
