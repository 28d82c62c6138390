using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// 저장 데이터 암호화용 키와 초기 벡터: 설치마다 한 번 만들어 사용자 단위로 보호하여 보관한다.
/// (Windows: DPAPI CurrentUser; 그 밖의 OS: 사용자만 읽을 수 있는 파일)
/// </summary>
internal sealed class SeedGenerator
{
    private AesKeyAndIV m_KeyMaterial;

    public SeedGenerator()
    {
        string folder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "DALTEDOR.Desktop.PrivateMessenger" );
        string path = Path.Combine( folder, "seed.bin" );
        byte[] material;
        if (File.Exists( path ))
        {
            material = File.ReadAllBytes( path );
            if (OperatingSystem.IsWindows())
            {
                material = ProtectedData.Unprotect( material, null, DataProtectionScope.CurrentUser );
            }
        }
        else
        {
            material = RandomNumberGenerator.GetBytes( 48 );
            Directory.CreateDirectory( folder );
            if (OperatingSystem.IsWindows())
            {
                File.WriteAllBytes( path, ProtectedData.Protect( material, null, DataProtectionScope.CurrentUser ) );
            }
            else
            {
                FileStreamOptions options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write, UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite };
                using (FileStream stream = new FileStream( path, options ))
                {
                    stream.Write( material );
                }
            }
        }
        m_KeyMaterial = new AesKeyAndIV();
        m_KeyMaterial.SetIV( material[0..16] );
        m_KeyMaterial.SetKey( material[16..48] );
    }

    public AesKeyAndIV GetKeyMaterial()
    {
        return m_KeyMaterial;
    }
}
