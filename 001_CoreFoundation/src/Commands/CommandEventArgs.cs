using System;

namespace CoreFoundation.Commands
{
    public class CommandEventArgs : EventArgs
    {
        /// <summary>
        /// The Command that is being routed.
        /// </summary>
        public ICommand Command
        {
            get { return command; }
        }
        /// <summary>
        /// The parameters associated with the command.
        /// </summary>
        public object[] Parameters
        {
            get { return parameters; }
        }
        /// <summary>
        /// The first parameter of the command, if any.
        /// </summary>
        public object Parameter
        {
            get
            {
                // Null or empty parameters give null instead of throwing.
                if (parameters == null || parameters.Length == 0)
                    return null;
                else
                    return parameters[0];
            }
        }

        public object this[int index]
        {
            get
            {
                // Out-of-range indices past the end give null. Negative indices are not guarded
                // and still throw.
                if (parameters == null || index >= parameters.Length)
                    return null;
                else
                    return parameters[index];
            }
        }
        private ICommand command = null;
        private object[] parameters = null;

        internal CommandEventArgs(ICommand command, object[] parameters)
        {
            // Every routed event needs a command because bindings inspect it to decide.
            if (command == null) throw new ArgumentNullException("command");

            this.command = command;
            this.parameters = parameters;
        }
    }

    public sealed class CanExecuteEventArgs : CommandEventArgs
    {
        /// <summary>
        /// A read only property to look at if the Command has been
        /// handled.
        /// </summary>
        public bool Handled
        {
            // Handled only when accepted and not asked to continue. Setting ContinueRouting lets
            // later bindings see the command even after CanExecute is true.
            get { return (CanExecute && !ContinueRouting); }
        }
        /// <summary>
        /// If the command can be handled by this handler
        /// </summary>
        public bool CanExecute { get; set; }
        /// <summary>
        /// If the event should continue to be routed to the next
        /// Command handler.
        /// </summary>
        public bool ContinueRouting { get; set; }

        internal CanExecuteEventArgs(ICommand command, object[] parameters)
            : base(command, parameters)
        {
        }
    }

    public sealed class ExecutedEventArgs : CommandEventArgs
    {
        /// <summary>
        /// If the Command has been handled
        /// </summary>
        public bool Handled { get; set; }

        internal ExecutedEventArgs(ICommand command, object[] parameters)
            : base(command, parameters)
        {
        }
    }
}
