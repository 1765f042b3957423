using System;
using System.Collections.Generic;

namespace CoreFoundation.Commands
{
    /// <summary>
    /// The Command Manager binds Commands to Command Handlers
    /// and also routes commands to their targets. The Command
    /// manager assumes all commands can be top level routed
    /// so no logic exists for routing to the parent Window.
    /// </summary>
    public static class CommandManager
    {
        // A dictionary of all command bindings.
        private static Dictionary<Type,
            List<CommandBinding>> bindingDict =
            new Dictionary<Type, List<CommandBinding>>();

        /// <summary>
        /// Dispatches the command by routing it to a command client.
        /// </summary>
        /// <param name="command">The command that is being
        /// dispatched.</param>
        /// <param name="parameters">Parameters that are specific
        /// to the command.</param>
        public static bool Dispatch(ICommand command, params object[] parameters)
        {
            // Lookup uses the exact runtime type, so a subclass of a bound command type finds no
            // bindings.
            if (command == null) throw new ArgumentNullException("command");

            Type commandType = command.GetType();
            List<CommandBinding> bindings = null;
            // With no bindings registered the command's own CanExecute/Execute is never tried, so
            // unbound commands always return false.
            if (!bindingDict.TryGetValue(commandType,out bindings))
            {
                // There are no command bindings for this command.
                return false;
            }

            // Create two event args so we simply have to reset
            // them.
            CanExecuteEventArgs canExecuteEventArgs =
                new CanExecuteEventArgs(command, parameters);
            ExecutedEventArgs executedEventArgs =
                new ExecutedEventArgs(command, parameters);

            // Check the CommandBindings first
            int ct = bindings.Count;
            // Bindings run in the order they were added. The first whose CanExecute reports
            // Handled wins and routing stops.
            for (int i = 0; i < ct; i++)
            {
                CommandBinding binding = bindings[i];

                canExecuteEventArgs.CanExecute = false;
                canExecuteEventArgs.ContinueRouting = false;
                binding.OnCanExecute(canExecuteEventArgs);

                if (canExecuteEventArgs.Handled)
                {
                    binding.OnExecuted(executedEventArgs);

                    // If the Executed event handler didn't handle the
                    // event, we mark it as handled here.
                    executedEventArgs.Handled = true;
                    // Only one binding ever executes a given dispatch.
                    break;
                }
            }

            // Reached only when no binding accepted. The command then gets a chance to run itself.
            if (!executedEventArgs.Handled)
            {
                // Ok, offload the execution of the command to the
                // binding.
                if (command.CanExecute(parameters))
                {
                    command.Execute(parameters);
                    executedEventArgs.Handled = true;
                }
            }

            // True when a binding or the command itself ran. False when nothing accepted it.
            return executedEventArgs.Handled;
        }

        /// <summary>
        /// Add a command binding from an object to a command handler.
        /// </summary>
        /// <param name="commandBinding"></param>
        public static void AddBinding(CommandBinding commandBinding)
        {
            if (commandBinding == null)
                throw new ArgumentNullException("commandBinding");

            // Bindings are keyed by type, so a binding without one cannot be stored.
            if (commandBinding.type == null)
                throw new ArgumentNullException("commandBinding.Command");

            Type commandType = commandBinding.type;
            List<CommandBinding> bindings = null;
            if (!bindingDict.TryGetValue(commandType, out bindings))
            {
                bindings = new List<CommandBinding>();
                bindingDict.Add(commandType, bindings);
            }

            // Check to see if the binding is there already.
            if(!bindings.Contains(commandBinding))
                bindings.Add(commandBinding);
        }

        /// <summary>
        /// Remove a binding from the Command Manager.
        /// </summary>
        /// <param name="commandBinding">The binding to remove
        /// from the Command Manager.</param>
        public static bool RemoveBinding(CommandBinding commandBinding)
        {
            if (commandBinding == null)
                throw new ArgumentNullException("commandBinding");

            if (commandBinding.type == null)
                throw new ArgumentNullException("commandBinding.Command");

            Type commandType = commandBinding.type;
            List<CommandBinding> bindings = null;
            if (!bindingDict.TryGetValue(commandType, out bindings))
            {
                // There were no bindings for this type of command.
                return false;
            }

            // Emptied lists stay in the dictionary, so a later Dispatch finds an empty list and
            // still returns false.
            return bindings.Remove(commandBinding);
        }
    }

}
