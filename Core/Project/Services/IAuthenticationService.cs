using ParameterStructure.Users;
using System.IO;

namespace SIMULTAN.Project.Services
{
    /// <summary>
    /// Lets a user of a project log in (the program asks for name and password). The project loaders look it up among
    /// the services they are given.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Authenticates a user of a project. On success the user and the project's encryption key are set in the users
        /// manager.
        /// </summary>
        /// <param name="usersManager">The users manager with the users of the project</param>
        /// <param name="projectFile">The project file (stored credentials are kept per file)</param>
        /// <returns>The current user of the users manager afterwards; null when nobody is logged in</returns>
        User Authenticate(UsersManager usersManager, FileInfo projectFile);
    }
}
