/*
 * Runs a callback per property when an INotifyPropertyChanged object raises PropertyChanged,
 * without the subscription keeping that object alive. The watcher holds the source only through a
 * WeakReference and subscribes through WPF's PropertyChangedEventManager, which calls back into
 * ReceiveWeakEvent. That passes the event to HandlePropertyChanged, which looks up the action that
 * Watch stored under the property name. Watch and Unwatch return the watcher, so calls can be
 * chained.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

/// <summary>
/// Generic wrapper
/// for PropertyChanged callback for weak event handling
/// </summary>
/// <typeparam name="T">INotifyPropertChanged type</typeparam>
public sealed class PropertyChangeWatcher<T> : System.Windows.IWeakEventListener
    where T : INotifyPropertyChanged
{
    /// <summary>
    /// One action per property name; watching a name again replaces its action.
    /// </summary>
    readonly Dictionary<string, Action<T>> actions;

    readonly WeakReference sourceRef;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="source">INotifyPropertChanged object</param>
    public PropertyChangeWatcher(T source)
    {
        if (source == null)
        {
            throw new ArgumentNullException("source");
        }
        
        this.sourceRef = new WeakReference(source);
        this.actions = new Dictionary<string, Action<T>>();
    }

    /// <summary>
    /// Specify action will be executed upon 
    /// PropertyChanged notification with a particular property
    /// </summary>
    /// <param name="property">Expression denoting property</param>
    /// <param name="action">callback delegate</param>
    /// <returns>itself so it can be chained together</returns>
    public PropertyChangeWatcher<T> Watch(Expression<Func<T, object>> property, Action<T> action)
    {
        if (property == null)
        {
            throw new ArgumentNullException("property");
        }
        
        // A lambda such as s => s.Title yields Title; a body that is not a member access yields
        // null and ends in the ArgumentException below.
        var propertyName = GetPropertyName(property);
        if (string.IsNullOrEmpty(propertyName))
        {
            throw new ArgumentException("Lambda expression not valid. Use () => NameOfProperty");
        }
        
        if (action == null)
        {
            throw new ArgumentNullException("action");
        }
        
        var source = GetSource();
        // If the source has already been collected, nothing is registered and the watcher is
        // returned unchanged.
        if (source != null)
        {
            actions[propertyName] = action;
            PropertyChangedEventManager.AddListener(source, this, propertyName);
        }
        return this;
    }

    /// <summary>
    /// Stops listening for a particular property's PropertyChanged 
    /// notification.
    /// </summary>
    /// <param name="property">Expression denoting property</param>
    /// <returns>itself so it can be chained together</returns>
    public PropertyChangeWatcher<T> Unwatch(Expression<Func<T, object>> property)
    {
        if (property == null)
        {
            throw new ArgumentNullException("property");
        }
        var propertyName = GetPropertyName(property);
        if (string.IsNullOrEmpty(propertyName))
        {
            throw new ArgumentException("Lambda expression not valid. Use () => NameOfProperty");
        }
        var source = GetSource();
        // Names that were never watched are ignored, so RemoveListener is only called for a
        // listener that was added.
        if (source != null && actions.ContainsKey(propertyName))
        {
            actions.Remove(propertyName);
            PropertyChangedEventManager.RemoveListener(source, this, propertyName);
        }
        return this;
    }

    /// <summary>
    /// Implementation of <see cref="System.Windows.IWeakEventListener"/>.
    /// <example>This is called by WPF interfaces.</example>  
    /// </summary>
    bool System.Windows.IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
        var handled = false;
        
        // Events from other weak event managers are left unhandled.
        if (managerType == typeof (PropertyChangedEventManager))
        {
            HandlePropertyChanged(sender, e as PropertyChangedEventArgs, out handled);
        }
        return handled;
    }

    void HandlePropertyChanged(object sender, PropertyChangedEventArgs args, out bool handled)
    {
        handled = false;

        if (args != null && sender is T)
        {
            string propertyName = args.PropertyName;
            T source = (T) sender;
            // A null or empty name means all properties changed, so every registered action runs.
            // ToArray takes a snapshot so that an action calling Watch or Unwatch does not change
            // the dictionary mid-loop.
            if (string.IsNullOrEmpty(propertyName))
            {
                var actionToCall = actions.Values.ToArray();
                foreach (var item in actionToCall)
                {
                    item.Invoke(source);
                }
                handled = true;
            }
            else
            {
                Action<T> action;
                // Changes to unwatched properties leave handled false.
                if (actions.TryGetValue(propertyName, out action))
                {
                    action.Invoke(source);
                    handled = true;
                }
            }
        }
    }

    static string GetPropertyName(Expression<Func<T, object>> expression)
    {
        var lambdaExpression = expression as LambdaExpression;
        MemberExpression memberExpression;
        
        // For a value-type property the lambda boxes the result to object, so the body is a
        // Convert node wrapping the member access, e.g. s => s.Count.
        if (lambdaExpression.Body is UnaryExpression)
        {
            var unaryExpression = lambdaExpression.Body as UnaryExpression;
            memberExpression = unaryExpression.Operand as MemberExpression;
        }
        else
        {
            memberExpression = lambdaExpression.Body as MemberExpression;
        }
        if (memberExpression != null)
        {
            var property = memberExpression.Member as PropertyInfo;
            return property.Name;
        }
        return null;
    }

    T GetSource()
    {
        try
        {
            // Target is null once the source is collected; for a value-type T that cast throws,
            // and the catch turns it into default(T).
            return (T) sourceRef.Target;
        }
        catch
        {
            return default(T);
        }
    }
}
