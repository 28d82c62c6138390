// Stand-in for System.Windows.Interactivity.EventTrigger (Blend SDK, not served by any registry):
// subscribes to the named event of the element it is attached to and invokes its actions with
// the event's arguments.

using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    [ContentProperty("Actions")]
    public sealed class EventTrigger : Freezable
    {
        private static readonly DependencyProperty ActionsProperty =
            DependencyProperty.Register("Actions", typeof(FreezableCollection<TriggerAction>), typeof(EventTrigger), new PropertyMetadata(null));

        private readonly FreezableCollection<TriggerAction> actions;
        private DependencyObject associatedObject;

        public EventTrigger()
        {
            actions = new FreezableCollection<TriggerAction>();
            ((INotifyCollectionChanged)actions).CollectionChanged += OnActionsChanged;
            SetValue(ActionsProperty, actions);
        }

        public string EventName { get; set; }

        public FreezableCollection<TriggerAction> Actions
        {
            get { return actions; }
        }

        internal void Attach(DependencyObject element)
        {
            associatedObject = element;
            EventInfo eventInfo = element.GetType().GetEvent(EventName);
            MethodInfo handler = typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.Instance | BindingFlags.NonPublic);
            eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
            foreach (TriggerAction action in actions)
            {
                action.Attach(element);
            }
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (TriggerAction action in actions)
            {
                action.CallInvoke(e);
            }
        }

        private void OnActionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (associatedObject == null || e.NewItems == null)
            {
                return;
            }
            foreach (TriggerAction action in e.NewItems)
            {
                action.Attach(associatedObject);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }
}
