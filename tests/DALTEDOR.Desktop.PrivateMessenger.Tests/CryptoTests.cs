using System.Security.Cryptography;
using Xunit;

public class CryptoTests {
    private static AesKeyAndIV MakeSessionKey() {
        AesKeyAndIV context = new AesKeyAndIV();
        RandomNumberGenerator.Fill(context.GetIV());
        context.SetKey(SHA256.HashData(RandomNumberGenerator.GetBytes(512)));
        return context;
    }

    [Fact]
    public void AesCipherRoundTripsUnderSessionKey() {
        AesCipher cipher = new AesCipher();
        AesKeyAndIV context = MakeSessionKey();
        string encrypted = cipher.EncryptString("Grüße, 안녕하세요 <msg/>", context);
        Assert.NotEqual(string.Empty, encrypted);
        Assert.Equal("Grüße, 안녕하세요 <msg/>", cipher.DecryptString(encrypted, context));
    }

    [Fact]
    public void AesCipherWithWrongKeyDoesNotRecoverText() {
        AesCipher cipher = new AesCipher();
        AesKeyAndIV context = MakeSessionKey();
        string encrypted = cipher.EncryptString("secret text", context);
        AesKeyAndIV other = MakeSessionKey();
        other.SetIV(context.GetIV());
        Assert.NotEqual("secret text", cipher.DecryptString(encrypted, other));
    }

    [Fact]
    public void KeyHoldersDeriveTheSameKeyFromExchangedBlobs() {
        EcdhKeyExchange local = new EcdhKeyExchange();
        EcdhKeyExchange remote = new EcdhKeyExchange();
        byte[] localBlob = local.PublicKey;
        byte[] remoteBlob = remote.PublicKey;
        Assert.Equal(72, localBlob.Length);
        Assert.Equal(new byte[] { 0x45, 0x43, 0x4B, 0x31, 0x20, 0, 0, 0 }, localBlob[0..8]);
        byte[] localKey = local.DeriveSharedKey(remoteBlob);
        Assert.Equal(32, localKey.Length);
        Assert.Equal(localKey, remote.DeriveSharedKey(localBlob));
    }

    [Fact]
    public void KeyHolderRefusesPointOffTheCurve() {
        byte[] blob = new EcdhKeyExchange().PublicKey;
        blob[71] ^= 1;
        Assert.Null(new EcdhKeyExchange().DeriveSharedKey(blob));
    }

    [Fact]
    public void CurveOrderTimesBasePointIsInfinity() {
        // LicenseRequest.SetUnitName: the licence templates verify on ECC_256 only
        EllipticCurve curve = new EllipticCurve(new CloneableEngine(ParameterSet.Curves[(int)WordConverter.CipherVariant.ECC_256]));
        Assert.Equal(79u, curve.GroupOrder.GetBitLength());
        Assert.NotEqual(0u, curve.BasePoint.LowerPart.coefficients[0] + curve.BasePoint.UpperPart.coefficients[0]);
        FieldElement product = curve.GroupOrder * curve.BasePoint;
        Assert.Equal(0u, product.LowerPart.coefficients[0] + product.UpperPart.coefficients[0]);
    }

    [Fact]
    public void AesCipherDecryptsToThePlainBytes() {
        AesCipher cipher = new AesCipher();
        AesKeyAndIV context = MakeSessionKey();
        byte[] plain = RandomNumberGenerator.GetBytes(37);
        Assert.Equal(plain, cipher.DecryptToBytes(cipher.EncryptBytes(plain, context), context));
    }

    [Fact]
    public void PolynomialEqualsOneOnlyWhenItIsTheConstantOne() {
        BigPolynomial p = new BigPolynomial();
        p.coefficients[0] = 2;
        p.coefficients[1] = 1;
        p.coefficients[2] = 5;
        Assert.False(p == 1u);
        Assert.True(p != 1u);
        p.coefficients[0] = 1;
        Assert.True(p == 1u);
        Assert.False(p != 1u);
    }

    [Fact]
    public void BitWriterReadsBackConsecutiveValues() {
        BitWriter writer = new BitWriter(16 + 32 + 4 + 12 + 16);
        writer.WriteUInt16(0x1234);
        writer.WriteUInt32(0x89ABCDEF);
        writer.WriteBits(new byte[] { 0xA0 }, 4);
        writer.WriteBits(new byte[] { 0x5C, 0x30 }, 12);
        writer.WriteUInt16(0xBEEF);
        BitWriter reader = new BitWriter();
        reader.SetBuffer(writer.GetBuffer(), 80);
        reader.ReadUInt16(out ushort first);
        reader.ReadUInt32(out uint second);
        byte[] nibble = new byte[1];
        reader.ReadBits(nibble, 4);
        reader.ReadUInt16Bits(out ushort twelve, 12);
        reader.ReadUInt16(out ushort last);
        Assert.Equal(new uint[] { 0x1234, 0x89ABCDEF, 0xA0, 0x5C30, 0xBEEF }, new uint[] { first, second, nibble[0] & 0xF0u, twelve, last });
    }
}
