/// <summary>
/// Writes and reads bit fields most-significant-bit first in a byte array. Both directions share
/// one cursor, _bitPos, and each call advances it by exactly the bit count given. The UInt16 and
/// UInt32 helpers use big-endian bytes, and GetBuffer returns the live array.
/// </summary>
internal sealed class BitWriter 
{
    byte[]  _body;
    int     _bytePos;
    int     _bitPos;

    /// <summary>
    /// Entry j keeps the top j bits of a byte, e.g. entry 3 is 0xE0, so bits already written before
    /// the cursor survive a write.
    /// </summary>
    byte[]  bytesMask = { 0x00, 0x80, 0xC0, 0xE0, 0xF0, 0xF8, 0xFC, 0xFE, 0xFF };

    public BitWriter()
    {
        _bytePos = 0;
        _bitPos = 0;
    }

    public BitWriter(int size) : this()
    {
        // size is in bits, rounded up to whole bytes: 20 bits gives 3 bytes.
        _body = new byte[(size + 7) >> 3];
    }

    public void SetBuffer(byte[] body, int size)
    {
        _body = body;
    }
    public int WriteBits(byte[] buf, int len)
    {
        int bi;
        int j = _bitPos & 0x07;
        int k;
        int mask = 8-j;  //the rightmost number of bits that can be reserved for the current body

        k = 0;
        for (bi=len;bi>0;)
        {
            // E.g. cursor at bit 3 writing 0xFF: j = 3 and mask = 5, so this byte keeps its top 3
            // bits and gets 0x1F, the next byte is overwritten with 0xE0, and the cursor ends at
            // bit 11.
            _body[_bytePos] = (byte)((_body[_bytePos] & bytesMask[j])|(buf[k] >> j));
            bi = (bi > mask) ? (bi-mask) : 0;
            if(bi>0)
            {
                _bytePos ++;
                _body[_bytePos] = (byte)(buf[k] << mask);
                bi = (bi > j) ? (bi-j) : 0;
            }
            k ++;
        }
        _bitPos += len;
        _bytePos = _bitPos >> 3;
        return len;
    }
    public int WriteUInt32(uint val)
    {
        byte[] str = new byte[4];

        str[0] = (byte)(val >> 24);
        str[1] = (byte)(val >> 16 & 0xff);
        str[2] = (byte)(val >> 8 & 0xff);
        str[3] = (byte)(val & 0xff);

        return WriteBits(str, 32);
    }
    public int WriteUInt16(ushort val)
    {
        byte[] str = new byte[2];

        str[0] = (byte)(val >> 8);
        str[1] = (byte)(val & 0xff);

        return WriteBits(str, 16);
    }
    public int ReadBits(byte[] buf, int len)
    {
        int bi, bj;
        int j = 8-(_bitPos & 0x07);	// 1. To read the rightmost number of bits available
        int i = 8-j;	                // 2. However, because of the number of bits not returned, the right shift to the remaining bits that must
        byte temp;

        bi = len;
        bj = 0;
        while(bi > 0)
        {
            // At cursor bit 3, j = 5 and i = 3: the 5 unread bits move to the top, then the next
            // byte's top 3 bits fill the rest.
            buf[bj] = (byte)(_body[_bytePos] << i);
            bi = (bi > j) ? (bi-j) : 0;
            if(bi>0)
            {
                    ++_bytePos;
                    temp = buf[bj];
                    temp = (byte)(temp | (_body[_bytePos] >> j));
                    buf[bj] = temp;
                    bi = (bi > i) ? (bi-i) : 0;
            }
            bj ++;
        }
        _bitPos += len;
        _bytePos = _bitPos >> 3;
        return len;
    }
    public int ReadUInt16(out ushort val)
    {
        return ReadUInt16Bits(out val, 16);
    }
    public int ReadUInt16Bits(out ushort val, int n)
    {
        byte[] str = new byte[2];
        int result = ReadBits(str, n);

        // Bits land from the high end of the value, so a read of fewer than 16 bits is not
        // right-aligned.
        val = (ushort)((str[0] << 8) | str[1]);

        return result;
    }
    public int ReadUInt32(out uint val)
    {
        return ReadUInt32Bits(out val, 32);
    }
    public int ReadUInt32Bits(out uint val, int n)
    {
        byte[] str = new byte[4];
        int result = ReadBits(str, n);

        val = ((uint)str[0] << 24) | ((uint)str[1] << 16) | ((uint)str[2] << 8) | (uint)str[3];

        return result;
    }
    public byte[] GetBuffer()
    {
        return _body;
    }
}
