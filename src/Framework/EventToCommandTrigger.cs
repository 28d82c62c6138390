/*
 * Binds an event on a WPF element to an ICommand through an Interactivity trigger action, and
 * keeps the element's IsEnabled in step with the command's CanExecute. Setting Command moves the
 * CanExecuteChanged subscription from the old command to the new one. Changes to Command or
 * CommandParameter, attachment and CanExecuteChanged all end in UpdateEnabled. When the event
 * fires, Invoke skips disabled elements and commands that refuse the parameter. Otherwise it
 * executes the command with an ExecutionContext wrapping the element, command, parameter and event
 * args.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace DALTEDOR.Desktop.PrivateMessenger.Framework
{
    public class EventToCommandTrigger : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(EventToCommandTrigger), new PropertyMetadata(null, OnCommandChanged));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(EventToCommandTrigger), new PropertyMetadata(null, OnCommandParameterChanged));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        private static void OnCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
           EventToCommandTrigger me = d as EventToCommandTrigger;
            if (me == null) return;
            // Before attachment there is no element to enable; OnAttached runs UpdateEnabled once
            // one exists.
            if (me.AssociatedObject == null) return;
            me.UpdateEnabled();
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnCommandChanged(d as EventToCommandTrigger, e);
        }

        private static void OnCommandChanged(EventToCommandTrigger me, DependencyPropertyChangedEventArgs e)
        {
            if (me == null) return;
            // Unhooking the old command stops a replaced command from still driving this element's
            // IsEnabled.
            if (e.OldValue != null) ((ICommand) e.OldValue).CanExecuteChanged -= me.CanExecuteChanged;
            ICommand newCommand = (ICommand) e.NewValue;
            if (newCommand != null) newCommand.CanExecuteChanged += me.CanExecuteChanged;
            me.UpdateEnabled();
        }

        protected override void Invoke(object parameter)
        {
            if (IsCommandDisabled()) return;
            ICommand command = Command;
            if (command == null || !command.CanExecute(CommandParameter)) return;
            // The cast requires the trigger's event argument to be an EventArgs or null; any other
            // type throws InvalidCastException.
            command.Execute(new ExecutionContext(AssociatedObject, command, CommandParameter, (EventArgs) parameter));
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            UpdateEnabled();
        }

        private bool IsCommandDisabled()
        {
            return AssociatedObject != null && !AssociatedObject.IsEnabled;
        }

        private void UpdateEnabled()
        {
            if (AssociatedObject == null) return;
            if (Command == null) return;
            // With no command, IsEnabled is left as it is; otherwise it mirrors CanExecute for the
            // current parameter, re-evaluated whenever either changes.
            AssociatedObject.IsEnabled = Command.CanExecute(CommandParameter);
        }

        private void CanExecuteChanged(object sender, EventArgs e)
        {
            UpdateEnabled();
        }
    }
}
