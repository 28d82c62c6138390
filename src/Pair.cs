using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

/// <summary>
/// This class represents an ordered 2-tuple whose first component is of type T0 and
/// whose second component is of type T1.
/// </summary>
/// <typeparam name="T0">
/// The type of the 'Item1' cotnstructor argument.
/// </typeparam>
/// <typeparam name="T1">
/// The type of the 'Item2' cotnstructor argument.
/// </typeparam>
internal sealed class Pair<T0, T1>
{
    /// <summary>
    /// The first component of the ordered 2-tuple.
    /// </summary>
    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private readonly T0 Item1;
    /// <summary>
    /// The second component of the ordered 2-tuple.
    /// </summary>
    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private readonly T1 Item2;

    /// <summary>
    /// Constructs a new instance of the 'Pair' type that
    /// represents the ordered 2-tuple whose ordinal values are determined
    /// by the the respective supplied argument values.
    /// </summary>
    /// <param name="first">
    /// A value of type T0 which represents the first
    /// ordinal value of this 2-tuple.
    /// </param>
    /// <param name="second">
    /// A value of type T1 which represents the second
    /// ordinal value of this 2-tuple.
    /// </param>
    [DebuggerHidden]
    public Pair( T0 first, T1 second )
    {
        this.Item1 = first;
        this.Item2 = second;
    }

    /// <summary>
    /// This method is equal to reading the read-only field 'Item1'.
    /// </summary>        
    public T0 GetFirst()
    {
        return this.Item1;
    }

    /// <summary>
    /// This method is equal to reading the read-only field 'Item2'.
    /// </summary>        
    public T1 GetSecond()
    {
        return this.Item2;
    }

    /// <summary>
    /// Returns a string representation of this 'Pair&lt;T0, T1&gt;' instance.
    /// </summary>
    /// <returns>
    /// The contents of this 'Pair&lt;T0, T1&gt;' instance expressed in string form.
    /// </returns>
    [DebuggerHidden]
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder( EncryptedStrings.GetString(844929810) );
        sb.Append( Item1 );
        sb.Append( EncryptedStrings.GetString(844929550) );
        sb.Append( Item2 );
        sb.Append( EncryptedStrings.GetString(844929761) );
        return sb.ToString();
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">
    /// The object to compare with the current object.
    /// </param>
    /// <returns>
    /// true if the specified object is equal to the current object; 
    /// otherwise, false.
    /// </returns>
    [DebuggerHidden]
    public override bool Equals( object obj )
    {
        var other = obj as Pair<T0, T1>;

        return other != null &&
               EqualityComparer<T0>.Default.Equals( this.Item1, other.Item1 ) &&
               EqualityComparer<T1>.Default.Equals( this.Item2, other.Item2 );
    }

    /// <summary>
    /// Gets the hashcode of this object instance.
    /// </summary>
    [DebuggerHidden]
    public override int GetHashCode()
    {
        int hash = 981164904;
        hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode( this.Item1 );
        hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode( this.Item2 );
        return hash;
    }
}
