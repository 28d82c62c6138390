using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// 문자열의 SHA-256 해시를 16진수 문자열로 구하는 클래스
/// </summary>
internal sealed class HexHashUtil
{
    public string HashText( string text, bool flag )
    {
        return Convert.ToHexStringLower( SHA256.HashData( Encoding.UTF8.GetBytes( text ) ) );
    }

    public bool AreStringsEqual( string left, string right )
    {
        return string.Equals( left, right, StringComparison.OrdinalIgnoreCase );
    }
}
