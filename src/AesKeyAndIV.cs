/// <summary>
/// AES256 초기 벡터(16 bytes)와 키(32 bytes) 보관 클래스
/// </summary>
public sealed class AesKeyAndIV
{
    private byte[] m_IV = new byte[16];

    private byte[] m_Key = new byte[32];

    public AesKeyAndIV()
    {
    }

    public byte[] GetIV()
    {
        return m_IV;
    }

    public void SetIV( byte[] value )
    {
        m_IV = value;
    }

    public byte[] GetKey()
    {
        return m_Key;
    }

    public void SetKey( byte[] value )
    {
        m_Key = value;
    }
}
