using System;

/// <summary>
/// Buffer that is read and written bit by bit
/// </summary>
internal sealed class BitBuffer
{
    protected byte[] buffer;
    protected int bitLength;
    protected int bitPosition;

    public BitBuffer()
    {
    }

    public BitBuffer(byte[] data, int bits)
    {
        Attach(data, bits);
    }

    ~BitBuffer()
    {
    }

    public void Allocate(int bits)
    {
        buffer = new byte[bits + 7 >> 3];
        bitLength = bits;
        bitPosition = 0;
    }

    public void Attach(byte[] data, int bits)
    {
        buffer = data;
        bitLength = bits;
        bitPosition = 0;
    }

    /// <summary>
    /// Reads bits from the current position into the target array
    /// </summary>
    public int ReadBits(byte[] target, int count)
    {
        if (count + bitPosition > bitLength)
        {
            count = bitLength - bitPosition;
        }
        if (count == 0)
        {
            return 0;
        }
        int total = count;
        byte lastMask = (byte)((1 << (total & 7)) - 1);
        int sourceIndex = bitPosition >> 3;
        int targetIndex, shift;
        byte current;
        int remaining;
        int byteCount = count + 7 >> 3;
        targetIndex = 0;
        shift = bitPosition & 7;
        remaining = 8 - shift;
        if (shift == 0)
        {
            while (byteCount-- > 0)
            {
                target[targetIndex++] = buffer[sourceIndex++];
            }
            bitPosition += count;
            if (lastMask > 0)
            {
                target[total >> 3] &= lastMask;
            }
            return total;
        }
        current = (byte)(buffer[sourceIndex] >> shift);
        bitPosition += count;
        for (; count > 8; count -= 8)
        {
            byte next = buffer[++sourceIndex];
            target[targetIndex++] = (byte)(current | next << remaining);
            current = (byte)(next >> shift);
        }
        if (count > 0)
        {
            if (count <= remaining)
            {
                target[targetIndex] = current;
                if (lastMask > 0)
                {
                    target[total >> 3] &= lastMask;
                }
                return total;
            }
            target[targetIndex] = (byte)(current | buffer[sourceIndex + 1] << remaining);
        }
        if (lastMask > 0)
        {
            target[total >> 3] &= lastMask;
        }
        return total;
    }

    /// <summary>
    /// Writes bits from the source array at the current position
    /// </summary>
    public int WriteBits(byte[] source, int count)
    {
        int targetIndex, sourceIndex, shift;
        byte lastMask;
        int total, free;
        byte value, carry;
        int capacity = bitLength + 7 >> 3 << 3;
        if (count + bitPosition > capacity)
        {
            count = capacity - bitPosition;
        }
        if (count <= 0)
        {
            return 0;
        }
        total = count;
        shift = bitPosition & 7;
        free = 8 - shift;
        sourceIndex = 0;
        targetIndex = bitPosition >> 3;
        if (free >= count)
        {
            byte mask = (byte)((1 << count) - 1 << shift);
            buffer[targetIndex] = (byte)(buffer[targetIndex] & ~mask | source[sourceIndex] << shift & mask);
            bitPosition += count;
            return total;
        }
        if (shift == 0)
        {
            bitPosition += count;
            for (; count >= 8; count -= 8)
            {
                buffer[targetIndex++] = source[sourceIndex++];
            }
            if (count > 0)
            {
                byte mask = (byte)((1 << count) - 1);
                buffer[targetIndex] = (byte)(source[sourceIndex] & mask | buffer[targetIndex] & ~mask);
            }
            return total;
        }
        carry = (byte)(buffer[targetIndex] & 255 >> free);
        lastMask = (byte)(255 >> 7 - (bitPosition + count - 1 & 7));
        bitPosition += count;
        for (; count >= 8; count -= 8)
        {
            value = source[sourceIndex++];
            buffer[targetIndex++] = (byte)(carry | value << shift);
            carry = (byte)(value >> free);
        }
        if (count == 0)
        {
            if (targetIndex < buffer.Length)
            {
                buffer[targetIndex] = (byte)(buffer[targetIndex] & ~lastMask | carry & lastMask);
            }
            return total;
        }
        if (count <= free)
        {
            if (targetIndex < buffer.Length)
            {
                buffer[targetIndex] = (byte)(buffer[targetIndex] & ~lastMask | (carry | source[sourceIndex] << shift) & lastMask);
            }
            return total;
        }
        value = source[sourceIndex];
        buffer[targetIndex++] = (byte)(carry | value << shift);
        buffer[targetIndex] = (byte)(buffer[targetIndex] & ~lastMask | value >> free & lastMask);
        return total;
    }

    public int SeekTo(int position)
    {
        return Seek(position, false);
    }

    /// <summary>
    /// Moves the bit position, relative or absolute, and returns the old one
    /// </summary>
    public int Seek(int position, bool relative)
    {
        int previous = bitPosition;
        bitPosition = relative ? bitPosition + position : position;
        return previous;
    }

    public int GetBitCount()
    {
        return bitLength;
    }

    /// <summary>
    /// Pads with zero bits up to the next byte boundary
    /// </summary>
    public void AlignToByte()
    {
        byte[] zero = new byte[1];
        if ((bitPosition & 7) > 0)
        {
            WriteBits(zero, 8 - (bitPosition & 7));
        }
    }

    public byte[] GetBuffer()
    {
        return buffer;
    }

    public void ClearBuffer()
    {
        for (int i = 0; i < bitLength + 7 >> 3; i++)
        {
            buffer[i] = 0;
        }
    }

    public int GetCapacity()
    {
        return bitLength;
    }
}
