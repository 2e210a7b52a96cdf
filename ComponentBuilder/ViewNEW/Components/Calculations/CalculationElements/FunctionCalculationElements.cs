/*
 * View models for binary and unary operator nodes of a multi-value expression, plus a small
 * preview object for each. A binary element wraps an expression node and lets the UI switch its
 * operation only within the operator group it already belongs to. It re-raises the node's
 * Operation changes as its own so bindings refresh. A unary element exposes a fixed display text
 * per operation. Each PreviewVM call builds a new preview object that reads the operation live
 * from its element.
 */
using ParameterStructure.Calculations;
using ParameterStructure.Parameter;
using ParameterStructure.SimObjects;
using SIMULTAN.UI;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.ComponentModel;

namespace ComponentBuilder.ViewNEW.Components.Calculations.CalculationElements
{
    /// <summary>
    /// Represents a <see cref="MultiValueExpressionBinary"/> function
    /// </summary>
    public class BinaryFunctionCalculationElement : BaseCalculationElement
    {
        /// <summary>
        /// Multiplicative-level operations. Every member becomes a key in
        /// AvailableOperationByCurrentOperation that maps to this same list instance, so a node
        /// using any of these can be switched to any other in this list.
        /// </summary>
        public static List<MultiValueCalculationBinaryOperation> MultiplyOperations = new List<MultiValueCalculationBinaryOperation>()
        {
            MultiValueCalculationBinaryOperation.Multiply,
            MultiValueCalculationBinaryOperation.Divide,
            MultiValueCalculationBinaryOperation.MatrixMultiply,
            MultiValueCalculationBinaryOperation.MatrixDotMultiply,
            MultiValueCalculationBinaryOperation.MatrixTransformByMatrix,
            MultiValueCalculationBinaryOperation.MatrixTransformByVector,
            MultiValueCalculationBinaryOperation.TransformRH,
            MultiValueCalculationBinaryOperation.TransformLH,
            MultiValueCalculationBinaryOperation.MatrixComponentMin,
            MultiValueCalculationBinaryOperation.MatrixComponentMax,
            MultiValueCalculationBinaryOperation.MatrixComponentMinAbs,
            MultiValueCalculationBinaryOperation.MatrixComponentMaxAbs,
            MultiValueCalculationBinaryOperation.MatrixComponentMaxAbsRetainSign,
            MultiValueCalculationBinaryOperation.MatrixGetRow,
            MultiValueCalculationBinaryOperation.MatrixGetAtIndex
        };

        /// <summary>
        /// Additive-level operations, mapped the same way; for example, a Subtract node offers Add,
        /// Subtract and MatrixConcat but none of the multiply group.
        /// </summary>
        public static List<MultiValueCalculationBinaryOperation> AddOperations = new List<MultiValueCalculationBinaryOperation>()
        {
            MultiValueCalculationBinaryOperation.Add,
            MultiValueCalculationBinaryOperation.Subtract,
            MultiValueCalculationBinaryOperation.MatrixConcat
        };

        /// <summary>
        /// The function that is represented by this element
        /// </summary>
        public MultiValueExpressionBinary Function { get; }


        /// <summary>
        /// Filled once by the static constructor. AvailableOperations indexes it directly, so the
        /// node's current operation must be in one of the two groups; otherwise the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        public static  Dictionary<MultiValueCalculationBinaryOperation, List<MultiValueCalculationBinaryOperation>> AvailableOperationByCurrentOperation =
            new Dictionary<MultiValueCalculationBinaryOperation, List<MultiValueCalculationBinaryOperation>>();

        /// <summary>
        /// The operations that are valid for this parameter
        /// </summary>
        public List<MultiValueCalculationBinaryOperation> AvailableOperations => AvailableOperationByCurrentOperation[this.Function.Operation];

        /// <summary>
        /// <see cref="MultiValueExpressionBinary.Operation"/>
        /// </summary>
        public MultiValueCalculationBinaryOperation Operation
        {
            get => this.Function.Operation;
            // Writes straight to the node; the UI sees the new value through the node's
            // PropertyChanged event, which Step_PropertyChanged forwards.
            set => this.Function.Operation = value;
        }

        /// <summary>
        /// Maps a node property name to the names this element re-raises; only Operation is
        /// forwarded, and both sides use the same name.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(Operation), new List<string>() { nameof(Operation) } }
        };

        /// <summary>
        /// Static field initializers run before this body, so both lists are already filled here.
        /// Dictionary.Add throws on a duplicate key, so an operation must not appear in both lists.
        /// </summary>
        static BinaryFunctionCalculationElement()
        {
            MultiplyOperations.ForEach(x => AvailableOperationByCurrentOperation.Add(x, MultiplyOperations));
            AddOperations.ForEach(x => AvailableOperationByCurrentOperation.Add(x, AddOperations));
        }

        public BinaryFunctionCalculationElement(MultiValueExpressionBinary expressionNode, Calculation calculation) : base(calculation)
        {
            this.Function = expressionNode;
            // Keeps Operation bindings current when the node is changed elsewhere.
            this.Function.PropertyChanged += Step_PropertyChanged;
        }

        /// <summary>
        /// Called when a property on the function node changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Step_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Node properties with no entry in the map are ignored.
            if (propertyTranslation.TryGetValue(e.PropertyName, out List<string> newProperties))
            {
                newProperties.ForEach(x => this.NotifyPropertyChanged(x));
            }
        }

        /// <summary>
        /// Returns the view model for the preview
        /// </summary>
        /// <returns></returns>
        public override object PreviewVM()
        {
            return new BinaryFunctionElementPreviewVM(this);
        }

        private bool isReset;

        /// <summary>
        /// Set from the markReset flag when the window view model builds the elements, that is,
        /// after the expression changed or after the calculation was just switched to multi-value
        /// mode. A change is raised only when the value actually differs.
        /// </summary>
        public bool IsReset
        {
            get => isReset;
            set
            {
                if (isReset != value)
                {
                    isReset = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }

    /// <summary>
    /// The preview element for the <see cref="BinaryFunctionCalculationElement"/>
    /// </summary>
    public class BinaryFunctionElementPreviewVM
    {
        private BinaryFunctionCalculationElement element;

        /// <summary>
        /// The represented operation
        /// </summary>
        public MultiValueCalculationBinaryOperation Operation => this.element.Operation;

        /// <summary>
        /// Holds the element rather than copying its operation, so Operation reflects later changes
        /// each time it is read.
        /// </summary>
        public BinaryFunctionElementPreviewVM(BinaryFunctionCalculationElement element)
        {
            this.element = element;
        }
    }

    /// <summary>
    /// Represents an <see cref="MultiValueExpressionUnary"/> function
    /// </summary>
    public class UnaryFunctionCalculationElement : BaseCalculationElement
    {
        /// <summary>
        /// The function node
        /// </summary>
        public MultiValueExpressionUnary Function { get; }

        /// <summary>
        /// The displayed text
        /// </summary>
        public string Text
        {
            get
            {
                // Only MatrixTranspose and Negative have text; every other unary operation yields
                // null.
                switch (Function.Operation)
                {
                    case MultiValueCalculationUnaryOperation.MatrixTranspose:
                        return "Transpose";

                    case MultiValueCalculationUnaryOperation.Negative:
                        return "-";

                    default:
                        return null;
                }
            }
        }

        public UnaryFunctionCalculationElement(MultiValueExpressionUnary function, Calculation calculation) : base(calculation)
        {
            this.Function = function;
        }

        /// <summary>
        /// Returns the view model for the preview
        /// </summary>
        /// <returns></returns>
        public override object PreviewVM()
        {
            return new UnaryFunctionElementPreviewVM(this);
        }
    }

    /// <summary>
    /// The preview elemenf for the <see cref="UnaryFunctionCalculationElement"/>
    /// </summary>
    public class UnaryFunctionElementPreviewVM
    {
        private UnaryFunctionCalculationElement element;

        /// <summary>
        /// The represented operation
        /// </summary>
        public MultiValueCalculationUnaryOperation Operation => this.element.Function.Operation;

        /// <summary>
        /// Reads the operation through the element's Function, since the unary element has no
        /// Operation property of its own.
        /// </summary>
        public UnaryFunctionElementPreviewVM(UnaryFunctionCalculationElement element)
        {
            this.element = element;
        }
    }
}
