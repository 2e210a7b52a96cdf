namespace GeometryViewer.Util.Communication
{
    /// <summary>
    /// The kind of a message shown to the user in the message display
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Plain information, e.g. "saved at ..."
        /// </summary>
        Information,
        /// <summary>
        /// Something did not work completely, the user should take note
        /// </summary>
        Warning,
        /// <summary>
        /// An operation could not be carried out
        /// </summary>
        Failure,
        /// <summary>
        /// An error occurred
        /// </summary>
        Error,
        /// <summary>
        /// The user is asked to choose one of the actions of the message
        /// </summary>
        Confirmation,
    }
}
