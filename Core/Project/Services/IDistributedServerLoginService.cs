namespace SIMULTAN.Project.Services
{
    /// <summary>
    /// Asks the user for the credentials of the server of a distributed project
    /// </summary>
    public interface IDistributedServerLoginService
    {
        /// <summary>
        /// Asks for user name and password
        /// </summary>
        /// <param name="title">The title of the dialog</param>
        /// <param name="defaultUsername">The user name shown at first</param>
        /// <returns>The user name, the password, whether they should be stored, and whether the user cancelled</returns>
        (string username, string password, bool saveCredentials, bool canceled) Authenticate(string title, string defaultUsername = "");
    }
}
