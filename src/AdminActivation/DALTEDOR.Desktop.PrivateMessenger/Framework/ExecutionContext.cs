using System;
using System.Windows.Input;

namespace DALTEDOR.Desktop.PrivateMessenger.Framework
{
    public sealed class ExecutionContext
    {
        private readonly object sender;
        private readonly ICommand commandRan;
        private readonly object commandParameter;
        private readonly EventArgs eventArgs;

        public ExecutionContext(object sender, ICommand commandRan, object commandParameter, EventArgs eventArgs)
        {
            this.sender = sender;
            this.commandRan = commandRan;
            this.commandParameter = commandParameter;
            this.eventArgs = eventArgs;
        }

        public object Sender
        {
            get { return sender; }
        }

        public ICommand CommandRan
        {
            get { return commandRan; }
        }

        public object CommandParameter
        {
            get { return commandParameter; }
        }

        public EventArgs EventArgs
        {
            get { return eventArgs; }
        }
    }
}
