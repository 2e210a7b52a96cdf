using GeometryViewer.Util.Communication;
using SIMULTAN.Util.UndoRedo;
using Xunit;

namespace Tests.Viewer
{
    /// <summary>
    /// The message display of the geometry viewer: messages with answers (e.g. "keep or delete the unreferenced
    /// geometry?" after a delete) and their undo step.
    /// </summary>
    public class CommunicationTests
    {
        [Fact]
        public void ShowMessage_AddsTheMessageAndItsAnswers()
        {
            var provider = CommunicationProvider.Instance;
            int shown = provider.Messages.Count, kept = 0, deleted = 0;

            var plain = provider.ShowMessage("saved", MessageType.Information);
            var question = provider.ShowMessage("delete?", MessageType.Confirmation, new[]
            {
                new CommunicationAction("Keep", () => kept++, false),
                new CommunicationAction("Delete", () => deleted++, true),
            });

            Assert.Equal(new[] { plain, question }, provider.Messages.Skip(shown));
            Assert.False(question.IsAnswered);

            question.Actions[1].Select();
            // A message is answered once: the other answer does nothing afterwards
            question.Actions[0].Select();
            question.Actions[1].Select();

            Assert.Equal(0, kept);
            Assert.Equal(1, deleted);
            Assert.True(question.IsAnswered);
            Assert.True(question.Actions[1].IsSelected);
            Assert.False(question.Actions[0].IsSelected);
        }

        [Fact]
        public void UndoItem_WithdrawsAnUnansweredQuestionAndShowsItAgain()
        {
            var provider = CommunicationProvider.Instance;
            var question = provider.ShowMessage("delete?", MessageType.Confirmation, new[] { new CommunicationAction("Keep", () => { }, false) });
            var undo = new CommunicationUndoItem(question);

            Assert.Equal(UndoExecutionResult.Success, undo.Execute());
            Assert.Contains(question, provider.Messages);

            undo.Undo();
            Assert.DoesNotContain(question, provider.Messages);

            undo.Redo();
            undo.Redo();
            Assert.Single(provider.Messages, question);

            // Once answered, the message stays where it is
            question.Actions[0].Select();
            undo.Undo();
            Assert.Contains(question, provider.Messages);
        }
    }
}
