using System.Windows;

namespace SIMULTAN.UI.Services
{
    /// <summary>
    /// The kind of a message shown by the <see cref="IMessageService"/>. Decides the icon of the message box.
    /// </summary>
    public enum MessageType
    {
        /// <summary>A neutral information</summary>
        Information,
        /// <summary>Same as <see cref="Information"/></summary>
        Info = Information,
        /// <summary>A warning</summary>
        Warning,
        /// <summary>Same as <see cref="Warning"/></summary>
        WARNING = Warning,
        /// <summary>An error</summary>
        Error,
        /// <summary>A question to the user</summary>
        Question,
        /// <summary>A question that is answered with yes or no</summary>
        YesNo,
    }

    /// <summary>
    /// Shows messages to the user
    /// </summary>
    public interface IMessageService
    {
        /// <summary>
        /// Shows a message with an OK button
        /// </summary>
        /// <param name="msg">The message text</param>
        /// <param name="title">The caption of the message</param>
        /// <param name="type">The kind of message</param>
        /// <param name="owner">The owner window, or null to use the default owner of the service</param>
        /// <returns>The button the user has pressed</returns>
        MessageBoxResult ShowMessage(string msg, string title, MessageType type = MessageType.Information, Window owner = null);

        /// <summary>
        /// Shows a message with the given buttons
        /// </summary>
        /// <param name="msg">The message text</param>
        /// <param name="buttons">The buttons the user can press</param>
        /// <param name="defaultResult">The result when the user closes the message without pressing a button</param>
        /// <param name="title">The caption of the message</param>
        /// <param name="type">The kind of message</param>
        /// <param name="owner">The owner window, or null to use the default owner of the service</param>
        /// <returns>The button the user has pressed</returns>
        MessageBoxResult ShowMessage(string msg, MessageBoxButton buttons, MessageBoxResult defaultResult, string title,
            MessageType type = MessageType.Information, Window owner = null);
    }
}
