/*
 * Tests command routing through CommandManager's bindings, which outlive a test, so Bind records
 * each binding and Dispose removes them all. Named builds a NamedCommand that logs its own
 * completion, showing when a command runs itself rather than through a binding.
 */
using System;
using System.Collections.Generic;
using CoreFoundation.Commands;
using Xunit;

namespace Tests.CoreFoundation
{
    public class CommandTests : IDisposable
    {
        private readonly List<CommandBinding> bindings = new List<CommandBinding>();
        private readonly List<string> calls = new List<string>();

        private sealed class Refused : GenericCommand
        {
            protected override bool CanExecute(object[] parameters) { return false; }
        }

        private sealed class Unbound : GenericCommand
        {
        }

        private T Bind<T>(T binding) where T : CommandBinding
        {
            CommandManager.AddBinding(binding);
            bindings.Add(binding);
            return binding;
        }

        private NamedCommand Named(string name)
        {
            return new NamedCommand(name, parameters => calls.Add("completed " + name + " " + string.Join(",", parameters)));
        }

        public void Dispose()
        {
            bindings.ForEach(b => CommandManager.RemoveBinding(b));
        }

        [Fact]
        public void NamedCommandsGoToTheBindingOfTheirName()
        {
            // e.Parameter is the first parameter and e[1] the second; e[2] is past the two given
            // and adds nothing to the text.
            NamedCommandBinding open = Bind(new NamedCommandBinding("open", e => calls.Add("open " + e.Parameter + " " + e[1] + e[2])));
            Bind(new NamedCommandBinding("close", e => calls.Add("close")));

            Assert.True(CommandManager.Dispatch(Named("open"), "door", 1));
            // No binding is named "save", so the command runs itself and Dispatch still returns
            // true.
            Assert.True(CommandManager.Dispatch(Named("save"), "file"));
            Assert.True(CommandManager.RemoveBinding(open));
            // Once "open" is unbound, that command also runs itself.
            Assert.True(CommandManager.Dispatch(Named("open"), "door"));

            Assert.Equal(new[] { "open door 1", "completed save file", "completed open door" }, calls);
        }

        [Fact]
        public void BindingsDecideInTurnAndTheCommandRunsItselfOnlyWhenNoneAccepts()
        {
            CommandBinding passOn = Bind(CommandBinding.Create<Refused>());
            // Setting ContinueRouting in CanExecute passes the command on, so this binding's
            // Executed never runs.
            passOn.CanExecute += e => { calls.Add("pass on"); e.ContinueRouting = true; };
            passOn.Executed += e => calls.Add("pass on executed");
            // A bare binding in second place neither logs nor stops routing, and accept is the
            // first to execute.
            Bind(CommandBinding.Create<Refused>());
            CommandBinding accept = Bind(CommandBinding.Create<Refused>());
            accept.Executed += e => calls.Add("accept executed");
            // late is never reached, because accept already took the command.
            CommandBinding late = Bind(CommandBinding.Create<Refused>());
            late.Executed += e => calls.Add("late executed");

            Assert.True(CommandManager.Dispatch(new Refused()));
            Assert.Equal(new[] { "pass on", "accept executed" }, calls);
            CommandManager.RemoveBinding(accept);
            CommandManager.RemoveBinding(late);
            calls.Clear();
            // With no binding accepting, Refused's CanExecute returns false, so the command does
            // not run itself and Dispatch returns false.
            Assert.False(CommandManager.Dispatch(new Refused()));
            Assert.Equal(new[] { "pass on" }, calls);
        }

        [Fact]
        public void CommandOfATypeWithoutBindingsIsNotRun()
        {
            Unbound command = new Unbound();
            command.ExecuteCompleted += parameters => calls.Add("completed");

            // With no binding for its type, the command is not run and no completion is raised.
            Assert.False(CommandManager.Dispatch(command));
            // Removing a binding that was never added returns false.
            Assert.False(CommandManager.RemoveBinding(CommandBinding.Create<Unbound>()));
            Assert.Empty(calls);
            Assert.Throws<ArgumentNullException>(() => CommandManager.Dispatch(null));
            Assert.Throws<ArgumentNullException>(() => CommandManager.AddBinding(new CommandBinding(null)));
        }
    }
}
