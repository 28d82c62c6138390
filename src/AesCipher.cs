using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

/// <summary>
/// AES256 암호화를 사용하기 위한 클래스이다.
/// </summary>
public sealed class AesCipher
{
    /// <summary>
    /// AES256 으로 메시지 암호화
    /// </summary>
    /// <param name="src">암호화할 메시지</param>
    /// <returns>암화화된 메시지</returns>
    public string EncryptString(string src, AesKeyAndIV keyAndIV)
    {
        string result = string.Empty;
        AesCryptoServiceProvider aesCrypto = null;

        ICryptoTransform cryptoTransform = null;
        MemoryStream memStream = null;
        CryptoStream cryptoStream = null;
        try
        {
            aesCrypto = new AesCryptoServiceProvider();
            aesCrypto.BlockSize = 128;     // 128bits 블럭
            aesCrypto.FeedbackSize = 128;  // 128bits 피드백
            aesCrypto.KeySize = 256;       // 256bits 키 길이 => AES 256

            // 초기 벡터 설정과 키 설정
            aesCrypto.IV = keyAndIV.GetIV();
            aesCrypto.Key = keyAndIV.GetKey();

            aesCrypto.Padding = System.Security.Cryptography.PaddingMode.ISO10126;

            //크립토 트랜스폼 생성
            cryptoTransform = aesCrypto.CreateEncryptor(aesCrypto.Key, aesCrypto.IV);

            //Unicode 타입을 Byte 형식으로 변환
            byte[] srcBytes;
            UTF8Encoding encoding = new UTF8Encoding();
            srcBytes = encoding.GetBytes(src);

            //메모리 스트림 생성
            memStream = new MemoryStream();

            //암호화 스트림 생성(작성모드)
            cryptoStream = new CryptoStream(memStream, cryptoTransform, CryptoStreamMode.Write);

            //암호화 수행
            cryptoStream.Write(srcBytes, 0, srcBytes.Length);

            //버퍼 블록 비우기
            cryptoStream.FlushFinalBlock();

            //암호화 된 결과를 Base64 포맷에 맞게 인코딩하여 리턴
            result = Convert.ToBase64String(memStream.ToArray());
        }
        catch (Exception)
        {
            result = string.Empty;
        }
        finally
        {
            //자원 해제
            try
            {
                cryptoTransform?.Dispose();
                memStream?.Close();
                cryptoStream?.Close();
                cryptoStream?.Clear();
                aesCrypto.Clear();
                aesCrypto.Dispose();
                aesCrypto = null;
            }
            catch { }
        }

        return result;
    }

    /// <summary>
    /// AES256 으로 메시지 암호화
    /// </summary>
    /// <param name="src">암호화할 메시지</param>
    /// <returns>암화화된 메시지</returns>
    public string EncryptBytes(byte[] src, AesKeyAndIV keyAndIV)
    {
        string result = string.Empty;
        AesCryptoServiceProvider aesCrypto = null;

        ICryptoTransform cryptoTransform = null;
        MemoryStream memStream = null;
        CryptoStream cryptoStream = null;
        try
        {
            aesCrypto = new AesCryptoServiceProvider();
            aesCrypto.BlockSize = 128;     // 128bits 블럭
            aesCrypto.FeedbackSize = 128;  // 128bits 피드백
            aesCrypto.KeySize = 256;       // 256bits 키 길이 => AES 256

            // 초기 벡터 설정과 키 설정
            aesCrypto.IV = keyAndIV.GetIV();
            aesCrypto.Key = keyAndIV.GetKey();

            aesCrypto.Padding = System.Security.Cryptography.PaddingMode.ISO10126;

            //크립토 트랜스폼 생성
            cryptoTransform = aesCrypto.CreateEncryptor(aesCrypto.Key, aesCrypto.IV);

            //메모리 스트림 생성
            memStream = new MemoryStream();

            //암호화 스트림 생성(작성모드)
            cryptoStream = new CryptoStream(memStream, cryptoTransform, CryptoStreamMode.Write);


            //암호화 수행
            cryptoStream.Write(src, 0, src.Length);

            //버퍼 블록 비우기
            cryptoStream.FlushFinalBlock();

            //암호화 된 결과를 Base64 포맷에 맞게 인코딩하여 리턴
            result = Convert.ToBase64String(memStream.ToArray());
        }
        catch (Exception)
        {
            result = string.Empty;
        }
        finally
        {
            //자원 해제
            try
            {
                cryptoTransform?.Dispose();
                memStream?.Close();
                cryptoStream?.Close();
                cryptoStream?.Clear();
                aesCrypto.Clear();
                aesCrypto.Dispose();
                aesCrypto = null;
            }
            catch { }
        }

        return result;
    }

    /// <summary>
    /// AES256 으로 메시지 복호화
    /// </summary>
    /// <param name="src">복호화할 메시지</param>
    /// <returns>복호화된 메시지</returns>
    public string DecryptString(string src, AesKeyAndIV keyAndIV)
    {
        string result = string.Empty;
        AesCryptoServiceProvider aesCrypto = null;

        ICryptoTransform cryptoTransform = null;
        MemoryStream memStream = null;
        CryptoStream cryptoStream = null;
        StreamReader streamReader = null;
        try
        {
            aesCrypto = new AesCryptoServiceProvider();
            aesCrypto.BlockSize = 128;     // 128bits 블럭
            aesCrypto.FeedbackSize = 128;  // 128bits 피드백
            aesCrypto.KeySize = 256;       // 256bits 키 길이 => AES 256

            // 초기 벡터 설정과 키 설정
            aesCrypto.IV = keyAndIV.GetIV();
            aesCrypto.Key = keyAndIV.GetKey();

            // Padding 설정 ISO10126
            aesCrypto.Padding = System.Security.Cryptography.PaddingMode.ISO10126;

            //크립토 트랜스폼 생성
            cryptoTransform = aesCrypto.CreateDecryptor(aesCrypto.Key, aesCrypto.IV);

            //Base64 포맷 문자열을 Byte[] 형식으로 변환
            byte[] srcBytes = Convert.FromBase64String(src);

            //바이트타입을 메모리스트림으로 설정
            memStream = new MemoryStream(srcBytes);

            //해독 스트림 생성
            cryptoStream = new CryptoStream(memStream, cryptoTransform, CryptoStreamMode.Read);

            //Stream 리더
            streamReader = new StreamReader(cryptoStream);

            //복호화 된 문자열
            result = streamReader.ReadToEnd();
        }
        catch (Exception)
        {
            result = string.Empty;
        }
        finally
        {
            //자원 해제
            try
            {
                cryptoTransform?.Dispose();
                memStream?.Close();
                cryptoStream?.Close();
                cryptoStream?.Clear();
                streamReader?.Close();
                aesCrypto.Clear();
                aesCrypto.Dispose();
                aesCrypto = null;
            }
            catch { }
        }
        return result;
    }

    /// <summary>
    /// AES256 으로 메시지 복호화
    /// </summary>
    /// <param name="src">복호화할 메시지</param>
    /// <returns>복호화된 메시지</returns>
    public byte[] DecryptToBytes(string src, AesKeyAndIV keyAndIV)
    {
        AesCryptoServiceProvider aesCrypto = null;

        MemoryStream memStream = null;
        CryptoStream cryptoStream = null;

        byte[] result = null;

        ICryptoTransform cryptoTransform = null;
        try
        {
            aesCrypto = new AesCryptoServiceProvider();
            aesCrypto.BlockSize = 128;     // 128bits 블럭
            aesCrypto.FeedbackSize = 128;  // 128bits 피드백
            aesCrypto.KeySize = 256;       // 256bits 키 길이 => AES 256

            // 초기 벡터 설정과 키 설정
            aesCrypto.IV = keyAndIV.GetIV();
            aesCrypto.Key = keyAndIV.GetKey();

            // Padding 설정 ISO10126
            aesCrypto.Padding = System.Security.Cryptography.PaddingMode.ISO10126;

            //크립토 트랜스폼 생성
            cryptoTransform = aesCrypto.CreateDecryptor(aesCrypto.Key, aesCrypto.IV);

            //Base64 포맷 문자열을 Byte[] 형식으로 변환
            byte[] srcBytes = Convert.FromBase64String(src);

            //바이트타입을 메모리스트림으로 설정
            memStream = new MemoryStream(srcBytes);

            //해독 스트림 생성
            cryptoStream = new CryptoStream(memStream, cryptoTransform, CryptoStreamMode.Read);

            result = new byte[memStream.Length];
            Array.Resize(ref result, cryptoStream.ReadAtLeast(result, result.Length, false));
        }
        catch (Exception)
        {
            result = null;
        }
        finally
        {
            //자원 해제
            try
            {
                cryptoTransform?.Dispose();
                memStream?.Close();
                cryptoStream?.Close();
                cryptoStream?.Clear();
                aesCrypto.Clear();
                aesCrypto.Dispose();
                aesCrypto = null;
            }
            catch { }
        }
        return result;
    }
}
