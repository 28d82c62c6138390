using System;
using System.Buffers.Binary;
using System.Numerics;

// Signed multi-precision integer over System.Numerics.BigInteger
internal sealed class BigNumber : ICloneable
{
    private BigInteger m_Value;

    public BigNumber()
    {
        m_Value = BigInteger.Zero;
    }

    private BigNumber( BigInteger value )
    {
        m_Value = value;
    }

    public static implicit operator BigNumber( uint value )
    {
        return new BigNumber( new BigInteger( value ) );
    }

    public static explicit operator uint( BigNumber value )
    {
        return (uint) (value.m_Value & uint.MaxValue);
    }

    public object Clone()
    {
        return new BigNumber( m_Value );
    }

    public uint GetBitLength()
    {
        return (uint) BigInteger.Abs( m_Value ).GetBitLength();
    }

    public int GetBit( uint index )
    {
        return (int) ((m_Value >> (int) index) & BigInteger.One);
    }

    public static BigNumber PowerOfTwo( uint exponent )
    {
        return new BigNumber( BigInteger.One << (int) exponent );
    }

    public static BigNumber ModPow( BigNumber value, BigNumber exponent, BigNumber modulus )
    {
        return new BigNumber( BigInteger.ModPow( value.m_Value, exponent.m_Value, modulus.m_Value ) );
    }

    public void SetWords( uint[] words, uint count )
    {
        byte[] bytes = new byte[count * 4];
        for (int index = 0; index < count; index++)
        {
            BinaryPrimitives.WriteUInt32LittleEndian( new Span<byte>( bytes, index * 4, 4 ), words[index] );
        }
        m_Value = new BigInteger( bytes, true, false );
    }

    public void GetWords( out uint[] words )
    {
        byte[] bytes = m_Value.IsZero ? new byte[0] : BigInteger.Abs( m_Value ).ToByteArray( true, false );
        words = new uint[(bytes.Length + 3) / 4];
        for (int index = 0; index < bytes.Length; index++)
        {
            words[index / 4] |= (uint) bytes[index] << (8 * (index % 4));
        }
    }

    public static BigNumber operator +( BigNumber left, BigNumber right )
    {
        return new BigNumber( left.m_Value + right.m_Value );
    }

    public static BigNumber operator -( BigNumber left, BigNumber right )
    {
        return new BigNumber( left.m_Value - right.m_Value );
    }

    public static BigNumber operator *( BigNumber left, BigNumber right )
    {
        return new BigNumber( left.m_Value * right.m_Value );
    }

    public static BigNumber operator /( BigNumber left, BigNumber right )
    {
        return new BigNumber( left.m_Value / right.m_Value );
    }

    public static BigNumber operator %( BigNumber left, BigNumber right )
    {
        return new BigNumber( left.m_Value % right.m_Value );
    }

    public static BigNumber operator &( BigNumber left, BigNumber right )
    {
        return new BigNumber( left.m_Value & right.m_Value );
    }

    public static BigNumber operator <<( BigNumber value, int count )
    {
        return new BigNumber( value.m_Value << count );
    }

    public static BigNumber operator >>( BigNumber value, int count )
    {
        return new BigNumber( value.m_Value >> count );
    }

    public static BigNumber operator ++( BigNumber value )
    {
        return new BigNumber( value.m_Value + BigInteger.One );
    }

    public static bool operator ==( BigNumber left, BigNumber right )
    {
        return left.m_Value == right.m_Value;
    }

    public static bool operator !=( BigNumber left, BigNumber right )
    {
        return !(left == right);
    }

    public static bool operator <( BigNumber left, BigNumber right )
    {
        return left.m_Value < right.m_Value;
    }

    public static bool operator >( BigNumber left, BigNumber right )
    {
        return left.m_Value > right.m_Value;
    }

    public override bool Equals( object obj )
    {
        BigNumber other = obj as BigNumber;
        return other is not null && m_Value == other.m_Value;
    }

    public override int GetHashCode()
    {
        return m_Value.GetHashCode();
    }
}
