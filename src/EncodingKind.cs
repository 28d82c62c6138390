/// <summary>
/// Text encoding of a licence key; the value is the number of bits per character
/// </summary>
public enum EncodingKind
{
    Base32 = 5,
    Base64 = 6
}
