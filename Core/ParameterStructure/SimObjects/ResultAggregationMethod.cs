namespace ParameterStructure.SimObjects
{
    /// <summary>
    /// How the results of several iterations of a multi-value calculation are combined
    /// </summary>
    public enum ResultAggregationMethod
    {
        /// <summary>The element-wise average of the results of all iterations</summary>
        Average,
        /// <summary>The results of all iterations side by side</summary>
        Separate,
    }
}
