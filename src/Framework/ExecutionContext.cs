using System;
using System.Windows.Input;

namespace DALTEDOR.Desktop.PrivateMessenger.Framework
{
    public sealed class ExecutionContext
    {
        public ExecutionContext(object sender, ICommand commandRan, object commandParameter, EventArgs eventArgs)
        {
        }
    }
}
