using SIMULTAN.UI.Controls.Windows;
using System.Windows;

namespace SIMULTAN.UI.Services.GenericWPFService
{
    /// <summary>
    /// Shows messages in a <see cref="DTMessageBox"/>
    /// </summary>
    public class MessageBoxMessageService : IMessageService
    {
        private Window defaultOwner;

        /// <param name="defaultOwner">The owner of the message boxes when the caller passes none. May be null</param>
        public MessageBoxMessageService(Window defaultOwner)
        {
            this.defaultOwner = defaultOwner;
        }

        /// <inheritdoc />
        public MessageBoxResult ShowMessage(string msg, string title, MessageType type = MessageType.Information, Window owner = null)
        {
            return ShowMessage(msg, MessageBoxButton.OK, MessageBoxResult.OK, title, type, owner);
        }

        /// <inheritdoc />
        public MessageBoxResult ShowMessage(string msg, MessageBoxButton buttons, MessageBoxResult defaultResult, string title,
            MessageType type = MessageType.Information, Window owner = null)
        {
            var realOwner = owner ?? this.defaultOwner;
            // An owner that is not shown yet cannot own a dialog
            if (realOwner != null && !realOwner.IsLoaded)
                realOwner = null;

            return DTMessageBox.Show(realOwner, msg, title, buttons, ToImage(type), defaultResult);
        }

        /// <summary>
        /// Returns the message box icon for a message type
        /// </summary>
        /// <param name="type">The message type</param>
        /// <returns>The icon of the message box</returns>
        public static MessageBoxImage ToImage(MessageType type)
        {
            switch (type)
            {
                case MessageType.Warning:
                    return MessageBoxImage.Warning;
                case MessageType.Error:
                    return MessageBoxImage.Error;
                case MessageType.Question:
                case MessageType.YesNo:
                    return MessageBoxImage.Question;
                default:
                    return MessageBoxImage.Information;
            }
        }
    }
}
