using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Provides fundamental support for the singleton design pattern.
/// </summary>
/// <typeparam name="Type">
/// The type that is to be treated as a singleton.
/// </typeparam>
internal sealed class SingletonHolder<Type> where Type : class, new()
{
    /// <summary>
    /// The raw instance of the singleton object.  We use the 'Lazy{Type}' type because
    /// it offers thread safe lazy instantiation.
    /// </summary>
    private static readonly Lazy<Type> _instance;

    /// <summary>
    /// This delegate is responsible for generating an instance of 'Type'.
    /// It effectively represents the equivelant 'new Type()'.
    /// </summary>
    private static System.Func<Type> _instanceCreator;

    private SingletonHolder()
    {
    }

    /// <summary>
    /// Properly initializes the singleton holder.
    /// </summary>
    static SingletonHolder()
    {
        if (SingletonHolder<Type>._instanceCreator == null)
        {
            SingletonHolder<Type>._instanceCreator = new System.Func<Type>(SingletonHolder<Type>.CreateInstance);
        }

        SingletonHolder<Type>._instance = new Lazy<Type>(SingletonHolder<Type>._instanceCreator);
    }

    /// <summary>
    /// Gets the instance of the encapsulated singleton reference.
    /// </summary>
    public static Type Instance()
    {
        return SingletonHolder<Type>._instance.Value;
    }

    static Type CreateInstance()
    {
        return new Type();
    }

}
