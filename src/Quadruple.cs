using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Linq;

/// <summary>
/// <para>
/// This class provides an object that holds four other objects, each of which is attached to the 
/// class as a "read-only" value.
/// </para>
/// <example>
/// Example of a class:
/// <code>
/// Quadruple&lt;Int32,Int32,Int32,Int32&gt; myObject = new Quadruple&lt;Int32,Int32,Int32,Int32&gt;(0,1,2,3);
/// </code>
/// The new instance can be accessed by the GetFirst/GetSecond/GetThird/GetFourth methods.
/// </example> 
/// </summary>
/// <typeparam name="TValue1">The type of the first value</typeparam>
/// <typeparam name="TValue2">The type of the second value</typeparam>
/// <typeparam name="TValue3">The type of the third value</typeparam>
/// <typeparam name="TValue4">The type of the fourth value</typeparam>
internal sealed class Quadruple<TValue1, TValue2, TValue3, TValue4>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TValue1 _Value1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TValue2 _Value2;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TValue3 _Value3;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TValue4 _Value4;

    /// <summary>
    /// [CLASS] Constructs a new instance of a Quadruple to which can be attached four read-only values.
    /// </summary>
    /// <param name="myValue1">Object/Value/String to be stored in the new Quadruple object</param>
    /// <param name="myValue2">Object/Value/String to be stored in the new Quadruple object</param>
    /// <param name="myValue3">Object/Value/String to be stored in the new Quadruple object</param>
    /// <param name="myValue4">Object/Value/String to be stored in the new Quadruple object</param>
    [DebuggerHidden]
    public Quadruple(TValue1 myValue1, TValue2 myValue2, TValue3 myValue3, TValue4 myValue4)
    {
        this._Value1 = myValue1;
        this._Value2 = myValue2;
        this._Value3 = myValue3;
        this._Value4 = myValue4;
    }

    /// <summary>
    /// [PROPERTY] Returns the Value1 ("First Value") stored in the Quadruple.
    /// </summary>
    /// <returns>TValue1 Value1</returns>
    public TValue1 GetFirst()
    {
        return _Value1;
    }

    /// <summary>
    /// [PROPERTY] Returns the Value2 ("Second Value") stored in the Quadruple.
    /// </summary>
    /// <returns>TValue2 Value2</returns>
    public TValue2 GetSecond()
    {
        return _Value2;
    }

    /// <summary>
    /// [PROPERTY] Returns the Value3 ("Third Value") stored in the Quadruple.
    /// </summary>
    /// <returns>TValue3 Value3</returns>
    public TValue3 GetThird()
    {
        return _Value3;
    }

    /// <summary>
    /// [PROPERTY] Returns the Value4 ("Fourth Value") stored in the Quadruple.
    /// </summary>
    /// <returns>TValue4 Value4</returns>
    public TValue4 GetFourth()
    {
        return _Value4;
    }

    /// <summary>
    /// [VALUE] Returns information about the Quadruple which may be useful when debugging.
    /// </summary>
    /// <returns><see cref="String"/></returns>
    [DebuggerHidden]
    public override string ToString()
    {
        StringBuilder myResult = new StringBuilder("Quadruple (");
        myResult.Append(_Value1);
        myResult.Append(", ");
        myResult.Append(_Value2);
        myResult.Append(", ");
        myResult.Append(_Value3);
        myResult.Append(", ");
        myResult.Append(_Value4);
        myResult.Append(")");
        return myResult.ToString();
    }

    /// <summary>
    /// [VALUE] Determines if the two Quadruple objects are equal
    /// </summary>
    /// <param name="myObject">Object to compare</param>
    /// <returns>Boolean value</returns>
    [DebuggerHidden]
    public override bool Equals(object myObject)
    {
        Quadruple<TValue1, TValue2, TValue3, TValue4> other = myObject as Quadruple<TValue1, TValue2, TValue3, TValue4>;
        return other != null &&
            EqualityComparer<TValue1>.Default.Equals(_Value1, other._Value1) &&
            EqualityComparer<TValue2>.Default.Equals(_Value2, other._Value2) &&
            EqualityComparer<TValue3>.Default.Equals(_Value3, other._Value3) &&
            EqualityComparer<TValue4>.Default.Equals(_Value4, other._Value4);
    }

    /// <summary>
    /// [VALUE] Returns a Hashcode for the Quadruple class.
    /// </summary>
    /// <returns>Hash code of the stored values</returns>
    [DebuggerHidden]
    public override int GetHashCode()
    {
        int myHashCode = -61347355;
        myHashCode = -1521134295 * myHashCode + EqualityComparer<TValue1>.Default.GetHashCode(_Value1);
        myHashCode = -1521134295 * myHashCode + EqualityComparer<TValue2>.Default.GetHashCode(_Value2);
        myHashCode = -1521134295 * myHashCode + EqualityComparer<TValue3>.Default.GetHashCode(_Value3);
        myHashCode = -1521134295 * myHashCode + EqualityComparer<TValue4>.Default.GetHashCode(_Value4);
        return myHashCode;
    }
}
