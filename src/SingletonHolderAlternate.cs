using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Provides fundamental support for the singleton design pattern.
/// </summary>
/// <typeparam name="Type">
/// The type that is to be treated as a singleton.
/// </typeparam>
internal sealed class SingletonHolderAlternate<Type> where Type : class, new()
{
    private static readonly Lazy<Type> _instance;

    private static System.Func<Type> _instanceCreator;

    private SingletonHolderAlternate()
    {
    }

    static SingletonHolderAlternate()
    {
        if (SingletonHolderAlternate<Type>._instanceCreator == null)
        {
            SingletonHolderAlternate<Type>._instanceCreator = new System.Func<Type>(SingletonHolderAlternate<Type>.CreateInstance);
        }

        SingletonHolderAlternate<Type>._instance = new Lazy<Type>(SingletonHolderAlternate<Type>._instanceCreator);
    }

    public static Type Instance()
    {
        return SingletonHolderAlternate<Type>._instance.Value;
    }
    static Type CreateInstance()
    {
        return new Type();
    }

}
