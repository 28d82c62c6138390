using System.Reflection;
using System.Runtime.CompilerServices;

// What the tests share: the string table's texts, the program's own hex reader, and view models
// run without their constructors (which need WPF).
internal sealed class TestHelpers : ViewModelBase {
    private const BindingFlags Own = BindingFlags.NonPublic | BindingFlags.Instance;

    public static string E(int id) {
        return EncryptedStrings.GetString(id);
    }

    public static byte[] ParseHex(string text) {
        return ParseHexBytes(text);
    }

    // The view model made without its constructor, with only the fields its handler reads.
    public static T Unconstructed<T>(params (string Name, object Value)[] fields) {
        T target = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        foreach ((string name, object value) in fields) {
            typeof(T).GetField(name, Own).SetValue(target, value);
        }
        return target;
    }

    public static object CallPrivate(object target, string method, params object[] args) {
        return target.GetType().GetMethod(method, Own).Invoke(target, args);
    }
}
