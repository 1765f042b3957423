/*
 * Generic command that carries a fixed name and can subscribe a completion callback, which runs
 * when the command executes.
 */
using System;

namespace CoreFoundation.Commands
{
    public class NamedCommand : GenericCommand
    {
        public string Name
        {
            get { return name; }
        }

        private string name = string.Empty;

        public NamedCommand(string name)
        {
            this.name = name;
        }

        public NamedCommand(string name, Action<object[]> completed)
        {
            this.name = name;
            ExecuteCompleted += completed;
        }
    }
}
