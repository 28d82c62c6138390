using System;

/// <summary>
/// Class to implement .NET 4.0 multi-threaded lazy allocation style Singleton pattern...
/// </summary>
/// <typeparam name="T">Class type</typeparam>
internal sealed class LazyInstance<T> where T : class, new()
{
    /// <summary>
    /// This static state belongs to this class alone, so for the same T it yields an instance
    /// distinct from LazyHolder&lt;T&gt; and LazyFactory&lt;T&gt;.
    /// </summary>
    static readonly Lazy<T> _singletonItem;

    static System.Func<T> _singletonItemCreator;

    private LazyInstance()
    {
        
    }

    static LazyInstance()
    {
        if (_singletonItemCreator == null)
        {
            _singletonItemCreator = CreateSingletonItem;
        }
        _singletonItem = new Lazy<T>(_singletonItemCreator);
    }

    public static T GetInstance()
    {
        return _singletonItem.Value;
    }

    static T CreateSingletonItem()
    {
        return new T();
    }
}
