using System;
using System.Buffers.Binary;
using System.Security.Cryptography;

/// <summary>
/// 이 프로세스의 ECDH P-256 키 쌍: 72 bytes 공개 키 blob ("ECK1", 32, X, Y)과 공유 키(SHA-256) 유도
/// </summary>
internal sealed class EcdhKeyExchange
{
    private const uint BlobMagic = 0x314B4345;

    private const int CoordinateLength = 32;

    private readonly object m_Lock = new object();

    private ECDiffieHellman m_KeyPair;

    public EcdhKeyExchange()
    {
    }

    public byte[] PublicKey
    {
        get
        {
            lock (m_Lock)
            {
                ECParameters parameters = GetKeyPair().ExportParameters( false );
                byte[] blob = new byte[8 + 2 * CoordinateLength];
                BinaryPrimitives.WriteUInt32LittleEndian( blob.AsSpan( 0 ), BlobMagic );
                BinaryPrimitives.WriteUInt32LittleEndian( blob.AsSpan( 4 ), CoordinateLength );
                parameters.Q.X.CopyTo( blob, 8 );
                parameters.Q.Y.CopyTo( blob, 8 + CoordinateLength );
                return blob;
            }
        }
    }

    public byte[] DeriveSharedKey( byte[] remoteBlob )
    {
        if (remoteBlob == null || remoteBlob.Length != 8 + 2 * CoordinateLength
            || BinaryPrimitives.ReadUInt32LittleEndian( remoteBlob.AsSpan( 0 ) ) != BlobMagic
            || BinaryPrimitives.ReadUInt32LittleEndian( remoteBlob.AsSpan( 4 ) ) != CoordinateLength)
        {
            return null;
        }
        ECParameters remoteParameters = new ECParameters
        {
            Curve = ECCurve.NamedCurves.nistP256,
            Q = new ECPoint { X = remoteBlob[8..(8 + CoordinateLength)], Y = remoteBlob[(8 + CoordinateLength)..] }
        };
        try
        {
            using (ECDiffieHellman remote = ECDiffieHellman.Create( remoteParameters ))
            {
                lock (m_Lock)
                {
                    return GetKeyPair().DeriveKeyFromHash( remote.PublicKey, HashAlgorithmName.SHA256 );
                }
            }
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    public void ClearKeys()
    {
        lock (m_Lock)
        {
            if (m_KeyPair != null)
            {
                m_KeyPair.Dispose();
                m_KeyPair = null;
            }
        }
    }

    private ECDiffieHellman GetKeyPair()
    {
        if (m_KeyPair == null)
        {
            m_KeyPair = ECDiffieHellman.Create( ECCurve.NamedCurves.nistP256 );
        }
        return m_KeyPair;
    }
}
