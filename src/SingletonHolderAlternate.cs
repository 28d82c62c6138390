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

    private static System.Func<Type> System_AssignValue;

    private SingletonHolderAlternate()
    {
    }

    static SingletonHolderAlternate()
    {
        if (SingletonHolderAlternate<Type>.System_AssignValue == null)
        {
            SingletonHolderAlternate<Type>.System_AssignValue = new System.Func<Type>(SingletonHolderAlternate<Type>.StaticEqalsRegister);
        }

        SingletonHolderAlternate<Type>._instance = new Lazy<Type>(SingletonHolderAlternate<Type>.System_AssignValue);
    }

    public static Type Instance()
    {
        Type temp = SingletonHolderAlternate<Type>._instance.Value;


        return temp;
    }
    static Type StaticEqalsRegister()
    {
        return new Type();
    }

}
