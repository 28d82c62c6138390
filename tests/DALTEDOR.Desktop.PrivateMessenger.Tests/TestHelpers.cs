// What the chat, key and envelope tests share: the string table's texts and the program's own hex reader.
internal sealed class TestHelpers : ViewModelBase {
    public static string E(int id) {
        return EncryptedStrings.GetString(id);
    }

    public static byte[] ParseHex(string text) {
        return ParseHexBytes(text);
    }
}
