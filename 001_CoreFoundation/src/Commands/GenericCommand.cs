/*
 * Command that can run by default and whose execution only raises ExecuteCompleted with the
 * parameters; subclasses override the protected virtual methods, and the explicit ICommand members
 * forward to them.
 */
using System;

namespace CoreFoundation.Commands
{
    public class GenericCommand : ICommand
    {
        public event Action<object[]> ExecuteCompleted;
        protected virtual bool CanExecute(object[] parameters)
        {
            return true;
        }

        protected virtual void Execute(object[] parameters)
        {
            if (ExecuteCompleted != null)
                ExecuteCompleted.Invoke(parameters);
        }

        bool ICommand.CanExecute(object[] parameters)
        {
            return CanExecute(parameters);
        }

        void ICommand.Execute(object[] parameters)
        {
            Execute(parameters);
        }
    }
}
