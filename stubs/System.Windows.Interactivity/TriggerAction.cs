// Stand-in for System.Windows.Interactivity.TriggerAction (Blend SDK, not served by any registry):
// an action that an EventTrigger attaches to an element and invokes when the trigger fires.
// It is a Freezable so that bindings on its properties find the element's DataContext.

namespace System.Windows.Interactivity
{
    public abstract class TriggerAction : Freezable
    {
        internal abstract void Attach(DependencyObject associatedObject);

        internal abstract void CallInvoke(object parameter);

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        private T associatedObject;

        protected T AssociatedObject
        {
            get { return associatedObject; }
        }

        internal override void Attach(DependencyObject associatedObject)
        {
            this.associatedObject = (T)associatedObject;
            OnAttached();
        }

        internal override void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected virtual void OnAttached()
        {
        }
    }
}
