using System.Collections.Generic;

/// <summary>
/// The program's string table. The original encrypted table was lost; each text below was
/// rebuilt from how its call sites use it (SQL, element names, formats, property names, messages).
/// </summary>
internal static class EncryptedStrings {
    private static readonly Dictionary<int, string> Table = new Dictionary<int, string> {
        { 844923266, "false" },
        { 844924661, "true" },
        { 844940291, "lic" },
        { 844942537, "{0:x2}" },
        { 844942670, " " },
        { 844945148, "ABCDEFGHJKLMNPQRSTUVWXYZ23456789" },
    };

    public static string GetString(int id) {
        string text;
        if (!Table.TryGetValue(id, out text)) {
            throw new KeyNotFoundException("No text for string id " + id);
        }
        return text;
    }
}
