/*
 * Binding registered for the NamedCommand type that runs its callback only for commands whose name
 * equals the binding's own name.
 */
namespace CoreFoundation.Commands
{
    public class NamedCommandBinding : CommandBinding
    {
        private string name = string.Empty;
        public NamedCommandBinding(string name, ExecutedEventHandler callback)
            : base(typeof(NamedCommand))
        {
            this.name = name;
            Executed += callback;
            CanExecute += IsCanExecute;
        }

        private void IsCanExecute(CanExecuteEventArgs e)
        {
            NamedCommand command = e.Command as NamedCommand;
            if (command == null)
            {
                e.CanExecute = false;
                return;
            }
            // Other command types are refused, and names must match exactly, case included.
            e.CanExecute = command.Name.Equals(name);
        }
    }
}
