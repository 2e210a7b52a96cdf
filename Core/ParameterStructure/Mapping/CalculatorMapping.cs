using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ComponentType = ParameterStructure.Component.Component;
using ParameterType = ParameterStructure.Parameter.Parameter;

namespace ParameterStructure.Mapping
{
    /// <summary>
    /// Problems of a <see cref="CalculatorMapping"/>
    /// </summary>
    public enum CalculatorMappingErrors
    {
        /// <summary>
        /// An output pair has a parameter whose propagation does not allow writing (neither Target nor TargetFromSource)
        /// </summary>
        InvalidPropagation,
        /// <summary>
        /// The mapping has no calculator component
        /// </summary>
        NoCalculator,
        /// <summary>
        /// The mapping has no output pair
        /// </summary>
        NoOutput,
        /// <summary>
        /// The calculator is the data component itself, or one of them contains the other
        /// </summary>
        SelfReference,
    }

    /// <summary>
    /// A pair of a parameter of the data component and a parameter of the calculator component
    /// </summary>
    public class CalculatorParameterMapping
    {
        /// <summary>
        /// The parameter of the data component
        /// </summary>
        public ParameterType DataParameter { get; }

        /// <summary>
        /// The parameter of the calculator component
        /// </summary>
        public ParameterType CalculatorParameter { get; }

        /// <summary>
        /// Creates a pair
        /// </summary>
        public CalculatorParameterMapping(ParameterType dataParameter, ParameterType calculatorParameter)
        {
            this.DataParameter = dataParameter ?? throw new ArgumentNullException(nameof(dataParameter));
            this.CalculatorParameter = calculatorParameter ?? throw new ArgumentNullException(nameof(calculatorParameter));
        }
    }

    /// <summary>
    /// Lets a data component use the calculations of another component (the calculator): the values of the input pairs
    /// are copied from the data component into the calculator, the calculator's calculations run, and the values of the
    /// output pairs are copied back into the data component.
    /// </summary>
    public class CalculatorMapping : PropertyChangedBase
    {
        private string name;
        /// <summary>
        /// The name of the mapping
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }

        /// <summary>
        /// The component whose calculations are used
        /// </summary>
        public ComponentType Calculator { get; internal set; }

        /// <summary>
        /// Data parameter → calculator parameter pairs copied before the calculation
        /// </summary>
        public ObservableCollection<CalculatorParameterMapping> InputMapping { get; } = new ObservableCollection<CalculatorParameterMapping>();

        /// <summary>
        /// Calculator parameter → data parameter pairs copied after the calculation
        /// </summary>
        public ObservableCollection<CalculatorParameterMapping> OutputMapping { get; } = new ObservableCollection<CalculatorParameterMapping>();

        /// <summary>
        /// Creates a mapping
        /// </summary>
        /// <param name="calculator">The calculator component</param>
        public CalculatorMapping(string name, ComponentType calculator)
        {
            this.name = name;
            this.Calculator = calculator;
        }

        /// <summary>
        /// Returns the problems of the mapping when it is used by the given data component
        /// </summary>
        /// <param name="dataComponent">The component that owns the mapping</param>
        public IEnumerable<CalculatorMappingErrors> GetErrors(ComponentType dataComponent)
        {
            if (this.Calculator == null)
            {
                yield return CalculatorMappingErrors.NoCalculator;
                yield break;
            }

            if (dataComponent != null && (this.Calculator == dataComponent || ComponentStructure.IsDirectOrIndirectChildOf(dataComponent, this.Calculator)
                || ComponentStructure.IsDirectOrIndirectChildOf(this.Calculator, dataComponent)))
                yield return CalculatorMappingErrors.SelfReference;

            if (this.OutputMapping.Count == 0)
                yield return CalculatorMappingErrors.NoOutput;

            if (this.OutputMapping.Any(x => !IsWritable(x.DataParameter) || !IsWritable(x.CalculatorParameter)))
                yield return CalculatorMappingErrors.InvalidPropagation;
        }

        /// <summary>
        /// Runs the mapping for the data component: copies the inputs into the calculator, executes the calculations of
        /// the calculator (and of its sub-components) and copies the outputs back.
        /// </summary>
        /// <param name="dataComponent">The component that owns the mapping</param>
        /// <returns>False when the mapping has errors (nothing is changed then)</returns>
        public bool Evaluate(ComponentType dataComponent)
        {
            if (this.GetErrors(dataComponent).Any())
                return false;

            foreach (var pair in this.InputMapping)
                pair.CalculatorParameter.ValueCurrent = pair.DataParameter.ValueCurrent;

            ParameterStructure.Algorithms.Component.ComponentCalculations.ExecuteAllCalculationChains(this.Calculator, true);

            foreach (var pair in this.OutputMapping)
                pair.DataParameter.ValueCurrent = pair.CalculatorParameter.ValueCurrent;
            return true;
        }

        private static bool IsWritable(ParameterType parameter)
        {
            return parameter.Propagation == InfoFlow.Target || parameter.Propagation == InfoFlow.TargetFromSource;
        }
    }
}
