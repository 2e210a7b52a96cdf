namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// The direction in which an element is used: along (+1) or against (-1) its own direction.
    /// Several names stand for the same value; casting to int gives the sign.
    /// </summary>
    public enum GeometricOrientation
    {
        /// <summary>
        /// Direction not known
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Along the element's own direction
        /// </summary>
        Forward = 1,
        /// <summary>
        /// Against the element's own direction
        /// </summary>
        Backward = -1,
        /// <summary>
        /// Same as <see cref="Forward"/> (the positive side of a face)
        /// </summary>
        POS = 1,
        /// <summary>
        /// Same as <see cref="Backward"/> (the negative side of a face)
        /// </summary>
        NEG = -1,
        /// <summary>
        /// Same as <see cref="Forward"/>
        /// </summary>
        POSITIVE = 1,
    }
}
