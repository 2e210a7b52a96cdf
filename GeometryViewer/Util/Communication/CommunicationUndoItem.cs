using SIMULTAN.Util.UndoRedo;

namespace GeometryViewer.Util.Communication
{
    /// <summary>
    /// Undo step for a message that asks the user a question about an operation. Undoing the operation
    /// withdraws the question while it is unanswered, redoing shows it again.
    /// </summary>
    public class CommunicationUndoItem : IUndoItem
    {
        private CommunicationMessage message;

        /// <summary>
        /// Creates a new undo item for a message that is already shown
        /// </summary>
        public CommunicationUndoItem(CommunicationMessage message)
        {
            this.message = message;
        }

        /// <summary>
        /// The message is shown when the item is created, nothing is done here
        /// </summary>
        public UndoExecutionResult Execute()
        {
            return UndoExecutionResult.Success;
        }

        /// <summary>
        /// Withdraws the message when it has not been answered yet
        /// </summary>
        public void Undo()
        {
            if (!this.message.IsAnswered)
                CommunicationProvider.Instance.Messages.Remove(this.message);
        }

        /// <summary>
        /// Shows the message again when it has been withdrawn
        /// </summary>
        public void Redo()
        {
            if (!this.message.IsAnswered && !CommunicationProvider.Instance.Messages.Contains(this.message))
                CommunicationProvider.Instance.Messages.Add(this.message);
        }
    }
}
