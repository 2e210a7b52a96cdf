using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace GeometryViewer.Util.Communication
{
    /// <summary>
    /// Collects the messages that are shown to the user in the message display of the GeometryViewer
    /// </summary>
    public class CommunicationProvider
    {
        /// <summary>
        /// The singleton instance
        /// </summary>
        public static CommunicationProvider Instance => instance;
        private static CommunicationProvider instance = new CommunicationProvider();

        /// <summary>
        /// All messages in the order in which they have been shown
        /// </summary>
        public ObservableCollection<CommunicationMessage> Messages { get; }

        /// <summary>
        /// Creates a new provider without messages
        /// </summary>
        private CommunicationProvider()
        {
            this.Messages = new ObservableCollection<CommunicationMessage>();
        }

        /// <summary>
        /// Shows a message without actions
        /// </summary>
        /// <returns>The message that has been added</returns>
        public CommunicationMessage ShowMessage(string text, MessageType type)
        {
            return ShowMessage(text, type, null);
        }

        /// <summary>
        /// Shows a message with actions the user can choose from. Each action can only be chosen once and
        /// choosing one disables the others.
        /// </summary>
        /// <param name="actions">The actions the user may choose, or null</param>
        /// <returns>The message that has been added</returns>
        public CommunicationMessage ShowMessage(string text, MessageType type, IEnumerable<CommunicationAction> actions)
        {
            var message = new CommunicationMessage(text, type, actions);
            this.Messages.Add(message);
            return message;
        }
    }

    /// <summary>
    /// A message in the message display
    /// </summary>
    public class CommunicationMessage
    {
        /// <summary>
        /// The text of the message
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// The kind of message
        /// </summary>
        public MessageType Type { get; }

        /// <summary>
        /// The actions the user can choose from (empty for plain messages)
        /// </summary>
        public ObservableCollection<CommunicationAction> Actions { get; }

        /// <summary>
        /// How long the message stays visible before the display fades out
        /// </summary>
        public TimeSpan? VisibilityDuration { get; set; }

        /// <summary>
        /// Creates a new message
        /// </summary>
        /// <param name="actions">The actions the user may choose, or null</param>
        public CommunicationMessage(string text, MessageType type, IEnumerable<CommunicationAction> actions)
        {
            this.Text = text;
            this.Type = type;
            this.Actions = actions == null ? new ObservableCollection<CommunicationAction>() : new ObservableCollection<CommunicationAction>(actions);
            this.VisibilityDuration = TimeSpan.FromSeconds(5);

            foreach (var action in this.Actions)
                action.Message = this;
        }

        /// <summary>
        /// True when one of the actions has been chosen
        /// </summary>
        public bool IsAnswered
        {
            get
            {
                foreach (var action in this.Actions)
                    if (action.IsSelected)
                        return true;
                return false;
            }
        }
    }

    /// <summary>
    /// An answer the user can give to a <see cref="CommunicationMessage"/>
    /// </summary>
    public class CommunicationAction : INotifyPropertyChanged
    {
        /// <summary>
        /// The text of the action (e.g. the button text)
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// True for the action that is suggested to the user
        /// </summary>
        public bool IsDefault { get; }

        /// <summary>
        /// True when the user has chosen this action
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            private set
            {
                this.isSelected = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
        private bool isSelected = false;

        /// <summary>
        /// The message this action belongs to
        /// </summary>
        public CommunicationMessage Message { get; internal set; }

        /// <summary>
        /// Chooses the action. Can only be executed while no action of the message has been chosen
        /// </summary>
        public ICommand Command { get; }

        private Action action;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Creates a new action
        /// </summary>
        /// <param name="text">The text of the action</param>
        /// <param name="action">Called when the user chooses the action</param>
        /// <param name="isDefault">True for the suggested action (default: false)</param>
        public CommunicationAction(string text, Action action, bool isDefault = false)
        {
            this.Text = text;
            this.action = action;
            this.IsDefault = isDefault;
            this.Command = new LCommand(x => this.Select(), x => this.Message == null || !this.Message.IsAnswered);
        }

        /// <summary>
        /// Chooses this action: calls the action and marks it as selected. Does nothing when an action of the
        /// message has already been chosen.
        /// </summary>
        public void Select()
        {
            if (this.Message != null && this.Message.IsAnswered)
                return;

            this.IsSelected = true;
            this.action?.Invoke();
        }
    }
}
