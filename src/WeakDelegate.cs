using System;
using System.Reflection;

/// <summary>
/// Holds a handler method with a weak reference to its target
/// </summary>
internal sealed class WeakDelegate
{
    private readonly MethodInfo handler;
    private readonly Type delegateType;
    private readonly WeakReference weakTarget;

    internal WeakDelegate(object target, MethodInfo handler, Type argumentType)
    {
        weakTarget = new WeakReference(target);
        this.handler = handler;
        if (argumentType == null)
        {
            delegateType = typeof(Action);
            return;
        }
        Type genericAction = typeof(Action<>);
        Type[] arguments = new Type[1];
        arguments[0] = argumentType;
        delegateType = genericAction.MakeGenericType(arguments);
    }

    internal Delegate CreateDelegate()
    {
        object target = weakTarget.Target;
        if (target != null)
        {
            return Delegate.CreateDelegate(delegateType, target, handler);
        }
        return null;
    }

    public bool IsTargetAlive()
    {
        return weakTarget.IsAlive;
    }
}
