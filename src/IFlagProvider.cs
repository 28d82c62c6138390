/// <summary>
/// Supplies an optional flag; callers must handle a null meaning unset.
/// </summary>
public interface IFlagProvider
{
    bool? GetFlag();
}
