/*
 * Checks that GlobalCommands.ClearCommands empties the static composite commands of the shell and
 * of the Ph1100, Ph1000 and Pv2000Pro modules. One handler is registered on each command, and one
 * command is executed to prove the registration took effect. The clear is then called and every
 * RegisteredCommands list is checked.
 */
using Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Xunit;

namespace Tests
{
    public class GlobalCommandsTests
    {
        [Fact]
        public void ClearCommandsTakesBackEveryRegistration()
        {
            var shown = 0;
            GlobalCommands.ShowDataViewCommand.RegisterCommand(new DelegateCommand(() => shown++));
            Ph1100GlobalCommands.RemoveTheAccumulatedDataCommand.RegisterCommand(new DelegateCommand<object>(o => shown++));
            Ph1000GlobalCommands.ShowInverterSetViewCommand2.RegisterCommand(new DelegateCommand<object>(o => shown++));
            Pv2000ProGlobalCommands.RemoteCommand.RegisterCommand(new DelegateCommand<object>(o => shown++));
            // Only ShowDataViewCommand runs, so the shared counter reaches exactly 1 and the other
            // three handlers are left untouched.
            GlobalCommands.ShowDataViewCommand.Execute(null);
            Assert.Equal(1, shown);

            GlobalCommands.ClearCommands();

            Assert.Empty(GlobalCommands.ShowDataViewCommand.RegisteredCommands);
            Assert.Empty(Ph1100GlobalCommands.RemoveTheAccumulatedDataCommand.RegisteredCommands);
            Assert.Empty(Ph1000GlobalCommands.ShowInverterSetViewCommand2.RegisteredCommands);
            Assert.Empty(Pv2000ProGlobalCommands.RemoteCommand.RegisteredCommands);
            // Prism's CompositeCommand reports false from CanExecute when it holds no child
            // commands, so this shows the clear reached the command itself and not only its list.
            Assert.False(GlobalCommands.ShowDataViewCommand.CanExecute(null));
        }
    }
}
