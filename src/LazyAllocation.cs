using System;

// Class to implement .NET 4.0 lazy allocation style Singleton pattern...

/// <summary>
/// Lazy 생성 Singleton 항목
/// </summary>
/// <typeparam name="T">Class type</typeparam>
internal sealed class LazyHolder<T> where T : class, new()
{
    /// <summary>
    /// A static field in a generic class is separate for each T, so each closed type has its own
    /// Lazy and its own instance.
    /// </summary>
    static readonly Lazy<T> _singletonItem;

    static System.Func<T> _singletonItemCreator;

    private LazyHolder()
    {

    }

    static LazyHolder()
    {
        if (_singletonItemCreator == null)
        {
            _singletonItemCreator = CreateSingletonItem;
        }
        // Lazy<T> built with only a factory uses ExecutionAndPublication, so concurrent first
        // calls still create exactly one T.
        _singletonItem = new Lazy<T>(_singletonItemCreator);
    }

    /// <summary>
    /// The first call runs T's parameterless constructor. An exception from it is cached by Lazy
    /// and rethrown on later calls.
    /// </summary>
    public static T GetInstance()
    {
        return _singletonItem.Value;
    }

    static T CreateSingletonItem()
    {
        return new T();
    }
}

/// <summary>
/// Class to implement .NET 4.0 multi-threaded lazy allocation style Singleton pattern...
/// </summary>
/// <typeparam name="T">Class type</typeparam>
internal sealed class LazyFactory<T> where T : class, new()
{
    /// <summary>
    /// This state is separate from LazyHolder&lt;T&gt;, so both return different instances of the
    /// same T.
    /// </summary>
    static readonly Lazy<T> _singletonItem;

    static System.Func<T> _singletonItemCreator;

    private LazyFactory()
    {
        
    }

    static LazyFactory()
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
