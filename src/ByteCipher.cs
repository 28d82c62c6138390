using System.Linq;

internal static class ByteCipher
{
    /// <summary>
    /// Transform does a basic encryption of a sequence of bytes, in place, using an explicit seed.
    /// </summary>
    /// <param name="myKey">The seed for the encryption.  Must hold at least three bytes.</param>
    /// <param name="myData">The data to be encrypted.  Can be an empty array, but cannot be null.</param>
    /// <returns>The encrypted data bytes</returns>
    public static byte[] Transform(byte[] myKey, byte[] myData)
    {
        /*
         * This is a basic obfuscation of data, not much more.
         * 
         * The cipher text is always the same size as the plain text.  The only fiddling around with bits is to avoid
         * the same plain text bytes encrypting to the same cipher text bytes - and to prevent a long runs of the same byte
         * from always encrypting to the same sequence of cipher text bytes
         */
        byte myKeyByte = myKey[1];
        int myDataLength = myData.Length;
        byte myNextTextByte = (byte)(myDataLength + 11 ^ myKeyByte + 7);
        uint myLcg = (myKey[0] | (uint)myKey[2] << 8) + ((uint)myNextTextByte << 3);
        ushort myMask = 0;
        for (int i = 0; i < myDataLength; ++i)
        {
            if ((i & 1) == 0)
            {
                // Take the upper 16 bits of the next LCG value; one byte is used per data byte
                myLcg = (uint)(myLcg * 214013 + 2531011);
                myMask = (ushort)(myLcg >> 16);
            }
            byte myMaskInUse = (byte)myMask;
            myMask >>= 8;
            byte myNextDataByte = myData[i];
            myData[i] = (byte)((myNextDataByte ^ myKeyByte) ^ (myNextTextByte + 3) ^ myMaskInUse);
            myNextTextByte = myNextDataByte;
        }
        return myData;
    }
}
