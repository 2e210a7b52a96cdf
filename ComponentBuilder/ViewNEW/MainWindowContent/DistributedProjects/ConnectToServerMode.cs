namespace ComponentBuilder.ViewNEW.MainWindowContent.DistributedProjects
{
    /// <summary>
    /// Defines the way the user is connecting to the server
    /// </summary>
    public enum ConnectToServerMode
    {
        /// <summary>
        /// Connect to an existing remote project
        /// </summary>
        Existing,

        /// <summary>
        /// Upload an existing local project
        /// </summary>
        New,
        
        /// <summary>
        /// User input was invalid
        /// </summary>
        Invalid
    }
}
