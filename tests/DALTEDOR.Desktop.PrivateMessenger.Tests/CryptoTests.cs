using System.Security.Cryptography;
using Xunit;

public class CryptoTests {
    private static CipherContext2 MakeSessionKey() {
        CipherContext2 context = new CipherContext2();
        RandomNumberGenerator.Fill(context.GetIV());
        context.SetKey(SHA256.HashData(RandomNumberGenerator.GetBytes(512)));
        return context;
    }

    [Fact]
    public void AesCipherRoundTripsUnderSessionKey() {
        AesCipher cipher = new AesCipher();
        CipherContext2 context = MakeSessionKey();
        string encrypted = cipher.EncryptString("Grüße, 안녕하세요 <msg/>", context);
        Assert.NotEqual(string.Empty, encrypted);
        Assert.Equal("Grüße, 안녕하세요 <msg/>", cipher.DecryptString(encrypted, context));
    }

    [Fact]
    public void AesCipherWithWrongKeyDoesNotRecoverText() {
        AesCipher cipher = new AesCipher();
        CipherContext2 context = MakeSessionKey();
        string encrypted = cipher.EncryptString("secret text", context);
        CipherContext2 other = MakeSessionKey();
        other.SetIV(context.GetIV());
        Assert.NotEqual("secret text", cipher.DecryptString(encrypted, other));
    }

    [Fact]
    public void KeyHoldersDeriveTheSameKeyFromExchangedBlobs() {
        AesKeyWrap local = new AesKeyWrap();
        AesKeyWrap remote = new AesKeyWrap();
        byte[] localBlob = local.PublicKey;
        byte[] remoteBlob = remote.PublicKey;
        Assert.Equal(72, localBlob.Length);
        Assert.Equal(new byte[] { 0x45, 0x43, 0x4B, 0x31, 0x20, 0, 0, 0 }, localBlob[0..8]);
        byte[] localKey = local.Unwrap(remoteBlob);
        Assert.Equal(32, localKey.Length);
        Assert.Equal(localKey, remote.Unwrap(localBlob));
    }

    [Fact]
    public void KeyHolderRefusesPointOffTheCurve() {
        byte[] blob = new AesKeyWrap().PublicKey;
        blob[71] ^= 1;
        Assert.Null(new AesKeyWrap().Unwrap(blob));
    }

    [Fact]
    public void CurveOrderTimesBasePointIsInfinity() {
        // LicenseRequest.SetUnitName: the licence templates verify on ECC_256 only
        ModularCurveCounter curve = new ModularCurveCounter(new CloneableEngine(ParameterSet.Curves[(int)WordConverter.CipherVariant.ECC_256]));
        Assert.Equal(79u, curve.GroupOrder.GetBitLength());
        Assert.NotEqual(0u, curve.CurrentPoint.LowerPart.coefficients[0] + curve.CurrentPoint.UpperPart.coefficients[0]);
        FieldElement product = curve.GroupOrder * curve.CurrentPoint;
        Assert.Equal(0u, product.LowerPart.coefficients[0] + product.UpperPart.coefficients[0]);
    }
}
