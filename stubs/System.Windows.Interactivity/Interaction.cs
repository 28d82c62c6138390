// Stand-in for System.Windows.Interactivity.Interaction (Blend SDK, not served by any registry):
// the attached Interaction.Triggers collection; each trigger added to it is attached to the element.

using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(FreezableCollection<EventTrigger>), typeof(Interaction), new PropertyMetadata(null));

        public static FreezableCollection<EventTrigger> GetTriggers(DependencyObject element)
        {
            FreezableCollection<EventTrigger> triggers = (FreezableCollection<EventTrigger>)element.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new FreezableCollection<EventTrigger>();
                ((INotifyCollectionChanged)triggers).CollectionChanged += (sender, e) =>
                {
                    if (e.NewItems == null)
                    {
                        return;
                    }
                    foreach (EventTrigger trigger in e.NewItems)
                    {
                        trigger.Attach(element);
                    }
                };
                element.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }
}
