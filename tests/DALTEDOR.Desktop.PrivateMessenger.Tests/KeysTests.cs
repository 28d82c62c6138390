using System;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Xunit;
using static TestHelpers;

public class KeysTests {
    [Fact]
    public void KeySetStoredUnderSeedKeyReadsBackThroughRowCache() {
        // As CryptoKeys stores a validated key set, and as the other modules read it back.
        AesCipher cipher = new AesCipher();
        AesKeyAndIV seed = LazyFactory<SeedGenerator>.GetInstance().GetKeyMaterial();
        int[] slots = { 844953164, 844953266, 844953249, 844953238 };
        string[] values = { Convert.ToHexString(RandomNumberGenerator.GetBytes(16)), Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
                            Convert.ToHexString(RandomNumberGenerator.GetBytes(32)), Convert.ToHexString(RandomNumberGenerator.GetBytes(32)) };
        RowCache store = new RowCache();
        for (int i = 0; i < slots.Length; i++) {
            store.Upsert(E(slots[i]), cipher.EncryptString(values[i], seed));
        }
        store.Upsert(E(844953308), E(844924661));

        RowCache reader = new RowCache();
        for (int i = 0; i < slots.Length; i++) {
            string stored = reader.Find(E(slots[i]));
            Assert.NotEqual(values[i], stored);
            Assert.Equal(values[i], cipher.DecryptString(stored, seed));
        }
        Assert.True(reader.IsLocked());
    }

    [Fact]
    public void DistributedKeySetParsesBackForTheMember() {
        // Key master side as CryptoKeysDistribution builds the message (its hex writer has ToHexString's format).
        EcdhKeyExchange keyMaster = new EcdhKeyExchange();
        EcdhKeyExchange member = new EcdhKeyExchange();
        AesCipher cipher = new AesCipher();
        XmlMessageBuilder builder = new XmlMessageBuilder();
        byte[] groupKey = RandomNumberGenerator.GetBytes(32);
        string adminKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        string dataKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

        AesKeyAndIV group = new AesKeyAndIV();
        group.SetKey(groupKey);
        RandomNumberGenerator.Fill(group.GetIV());
        AesKeyAndIV network = new AesKeyAndIV();
        RandomNumberGenerator.Fill(network.GetIV());
        network.SetKey(keyMaster.DeriveSharedKey(member.PublicKey));
        XElement message = new XElement(E(844950817),
            new XElement(E(844950807), cipher.EncryptString(builder.ToHexString(keyMaster.PublicKey).Replace(" ", string.Empty), group)),
            new XElement(E(844950798), builder.ToHexString(group.GetIV())),
            new XElement(E(844950883), builder.ToHexString(network.GetIV())),
            new XElement(E(844952937), cipher.EncryptString(adminKey, network)),
            new XElement(E(844952926), cipher.EncryptString(dataKey, network)));
        CallRecord record = new CallRecord();
        record.SetChannelId(Guid.NewGuid().ToString());
        record.SetSessionId(E(844951371));
        record.APartyNickName = "keymaster";
        record.BPartyNickName = "member";
        record.SetPayload(message.ToString());
        record.SetRequestContents(E(844942367));
        record.SetStatusCode(E(844942359));
        record.SetInitVector(builder.ToHexString(group.GetIV()));
        CallDetails details;
        new XmlRecordConverter().ConvertXmlPayload(record, out details);
        XElement received = XElement.Parse(builder.BuildRequestXml(details));

        // Member side as the listener reads it.
        Func<int, string> read = id => (string)received.Descendants(E(id)).First();
        Assert.Equal(E(844942367), read(844943189));
        AesKeyAndIV groupRead = new AesKeyAndIV();
        groupRead.SetKey(groupKey);
        groupRead.SetIV(ParseHex(read(844950798)));
        byte[] keyMasterKey = ParseHex(cipher.DecryptString(read(844950807), groupRead));
        Assert.Equal(keyMaster.PublicKey, keyMasterKey);
        AesKeyAndIV keyRead = new AesKeyAndIV();
        keyRead.SetKey(member.DeriveSharedKey(keyMasterKey));
        keyRead.SetIV(ParseHex(read(844950883)));
        Assert.Equal(adminKey, cipher.DecryptString(read(844952937), keyRead));
        Assert.Equal(dataKey, cipher.DecryptString(read(844952926), keyRead));
    }
}
