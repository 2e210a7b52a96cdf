using ComponentBuilder.WinUtils;
using Xunit;

namespace Tests.ComponentBuilder
{
#pragma warning disable CS0618 // RelayCommand is marked obsolete but still used by the program
    public class RelayCommandTests
    {
        [Fact]
        public void CanExecute_FollowsPredicate_AndExecuteRunsAction()
        {
            object received = null;
            var command = new RelayCommand(p => received = p, p => p is int i && i > 0);

            Assert.True(command.CanExecute(3));
            Assert.False(command.CanExecute(-1));
            command.Execute(7);
            Assert.Equal(7, received);
            Assert.True(new RelayCommand(_ => { }, null).CanExecute(null));
            Assert.Throws<ArgumentNullException>(() => new RelayCommand(null, null));
        }
    }
#pragma warning restore CS0618
}
