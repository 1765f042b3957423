using System;

namespace CoreFoundation.Commands
{
    /// <summary>
    /// Binds a command type to handlers. The CommandManager keys bindings by the exact runtime type
    /// passed here, so a binding for a base type never sees derived command instances.
    /// </summary>
    public class CommandBinding
    {
        /// <summary>
        /// A proprty that allowe binding specific to an object
        /// instance Command
        /// </summary>
        public ICommand Command { get; set; }
        /// <summary>
        /// An event handler that gets invoked before the
        /// Executed event during the routing process. This allows
        /// a CommandBinding to handle or reject a command.
        /// </summary>
        public event CanExecuteEventHandler CanExecute;
        /// <summary>
        /// An event that get's invoked during the routing process
        /// that allows a Command to be processed.
        /// </summary>
        public event ExecutedEventHandler Executed;

        internal Type type = null;

        public CommandBinding(Type type)
        {
            this.type = type;
        }

        public static CommandBinding Create<T>() where T : ICommand
        {
            return new CommandBinding(typeof(T));
        }

        /// <summary>
        /// Triggers the CanExecute on this binding.
        /// </summary>
        /// <param name="e"></param>
        internal void OnCanExecute(CanExecuteEventArgs e)
        {
            // A binding placed after one that already accepted the command is skipped, so earlier
            // bindings take priority.
            if (e.Handled) return;
            // An attached CanExecute handler decides on its own. With neither handler attached the
            // command stays not executable.
            if (CanExecute != null)
                CanExecute(e);
            else if (Executed != null)
                // If there is no CanExecute handler attached then we just
                // enable the command by default.
                e.CanExecute = true;
        }

        internal void OnExecuted(ExecutedEventArgs e)
        {
            if (e.Handled) return;
            // Marking Handled here keeps the command's own Execute from also running afterwards.
            if (Executed != null)
            {
                Executed(e);
                e.Handled = true;
            }
        }
    }
}
