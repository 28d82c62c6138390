using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Delivers messages by label to the [Metadata] methods of registered targets, held weakly
/// </summary>
public sealed class HandlerRegistry
{
    private readonly Dictionary<string, List<WeakDelegate>> sinks;

    public HandlerRegistry()
    {
        sinks = new Dictionary<string, List<WeakDelegate>>();
    }

    public void Register(object target)
    {
        MethodInfo[] methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        foreach (MethodInfo method in methods)
        {
            object[] attributes = method.GetCustomAttributes(typeof(MetadataAttribute), true);
            foreach (MetadataAttribute attribute in attributes)
            {
                lock (sinks)
                {
                    List<WeakDelegate> entries;
                    if (!sinks.TryGetValue(attribute.Label, out entries))
                    {
                        entries = new List<WeakDelegate>();
                        sinks.Add(attribute.Label, entries);
                    }
                    entries.Add(new WeakDelegate(target, method, attribute.TargetType));
                }
            }
        }
    }

    public void Send<T>(string label, T arg)
    {
        List<Delegate> handlers = new List<Delegate>();
        lock (sinks)
        {
            List<WeakDelegate> entries;
            if (!sinks.TryGetValue(label, out entries))
            {
                return;
            }
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                Delegate handler = entries[i].CreateDelegate();
                if (handler == null)
                {
                    entries.RemoveAt(i);
                }
                else
                {
                    handlers.Insert(0, handler);
                }
            }
        }
        foreach (Delegate handler in handlers)
        {
            if (handler is Action<T>)
            {
                ((Action<T>)handler)(arg);
            }
        }
    }
}
