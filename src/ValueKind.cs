/// <summary>
/// Tags a value as raw, integer or string, numbered zero to two.
/// </summary>
public enum ValueKind
{
    Raw = 0,
    Integer = 1,
    String = 2
}
